/*
 * Concrete REST service whose only addition is its fixed API base address.
 */
namespace QuanoNix.Service
{
    public class DefaultRestService : RestServiceBase
    {
        public override string ApiUrl => "https://platform.example/api";
    }
}
