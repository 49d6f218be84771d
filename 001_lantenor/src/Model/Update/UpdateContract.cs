/*
 * Describes one available update. Version is a System.Version, so versions compare numerically,
 * part by part.
 */
using System;

namespace DravaLio.WinPos.Model.Update
{
    public class UpdateContract
    {
        public string Id { get; set; }
        public Version Version { get; set; }
        public string Update_content { get; set; }
        public string Down_url { get; set; }
        public string Hash { get; set; }
    }
}
