using LitJson;
using QuanoNix.Model;
using QuanoNix.Util;
using UnityEngine;

namespace QuanoNix.Service
{
    /**
     * TargetMetaData class. Extends MetaData for target objects
     */
    public class TargetMetaData : MetaData<Target>
    {
    }
}
