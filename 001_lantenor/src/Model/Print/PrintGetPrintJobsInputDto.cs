/*
 * Query for one page of print jobs belonging to a device.
 */
namespace DravaLio.WinPos.Model.Print
{
    public class PrintGetPrintJobsInputDto
    {
        public long PageIndex { get; set; }
        public int PageSize { get; set; }
        public string DeviceId { get; set; }
    }
}
