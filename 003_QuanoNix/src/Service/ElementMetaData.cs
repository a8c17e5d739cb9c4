using QuanoNix.Model;
using QuanoNix.Util;

namespace QuanoNix.Service
{
    /**
    * ElementMetaData class.
    */
    public class ElementMetaData : MetaData<Element>
    {
    }
}
