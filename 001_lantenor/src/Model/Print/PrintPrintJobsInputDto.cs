/*
 * Request naming the print jobs to print, with all ids in one string.
 */
namespace DravaLio.WinPos.Model.Print
{
    public class PrintPrintJobsInputDto
    {
        public string Ids { get; set; }
    }
}
