/*
 * Shared, replaceable REST service instance; starts as the default service.
 */
namespace QuanoNix.Service
{
    public static class ZenlatorRestService
    {
        public static RestServiceBase Instance { get; set; } = new DefaultRestService();
    }
}
