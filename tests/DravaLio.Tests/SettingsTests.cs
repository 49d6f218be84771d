/*
 * Checks two infrastructure pieces that use the shared fixture. Settings written through the
 * configuration manager resolved from the container must be readable straight away, both through
 * the manager and through the process's app settings. The log compressor must pack only the .log
 * files of a folder into a gzip stream that holds a binary-serialized list of path and content
 * pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using DravaLio.Infrastructure.Configuration;
using DravaLio.Infrastructure.Dto;
using DravaLio.Infrastructure.Func;
using Xunit;

namespace DravaLio.Tests
{
    /// <summary>
    /// Joining the Abp collection shares one AbpFixture across these tests, and xUnit does not run
    /// tests in the same collection in parallel with each other.
    /// </summary>
    [Collection("Abp")]
    public class SettingsTests
    {
        private readonly AbpFixture _fixture;

        public SettingsTests(AbpFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Settings_written_are_read_back_at_once()
        {
            var config = _fixture.Resolve<IAppConfigManager>();
            // A fresh 32-digit hex value on each run means a value left over from an earlier run
            // cannot make the reads pass.
            var value = Guid.NewGuid().ToString("N");

            config.Write(new List<string[]> { new[] { "Uid", value }, new[] { "AutoPopKeyboard", "False" } });

            Assert.Equal(value, config.Read("Uid"));
            Assert.Equal("False", config.Read("AutoPopKeyboard"));
            // The same key must also show up in the process-wide app settings, so Write refreshes
            // them as well as its own store.
            Assert.Equal(value, System.Configuration.ConfigurationManager.AppSettings["Uid"]);
        }

        [Fact]
        public void GZipCompress_writes_the_logs_compressed()
        {
            var dir = Directory.CreateTempSubdirectory("lantenor-logs").FullName;
            try
            {
                File.WriteAllText(Path.Combine(dir, "a.log"), "第一行日志");
                File.WriteAllText(Path.Combine(dir, "b.log"), "second");
                // c.txt is the control file: the expected count of 2 shows that only .log files
                // are packed.
                File.WriteAllText(Path.Combine(dir, "c.txt"), "not a log");
                var target = Path.Combine(dir, "logs.gz");

                GZipCompress.Compress(dir, target);

                using var gzip = new GZipStream(File.OpenRead(target), CompressionMode.Decompress);
#pragma warning disable SYSLIB0011
                var files = (ArrayList)new BinaryFormatter().Deserialize(gzip);
#pragma warning restore SYSLIB0011
                Assert.Equal(2, files.Count);
                var first = (SerializeFileInfo)files[0];
                Assert.Equal(Path.Combine(dir, "a.log"), first.Path);
                Assert.Equal("第一行日志", Encoding.UTF8.GetString(first.Content));
                Assert.Equal("second", Encoding.UTF8.GetString(((SerializeFileInfo)files[1]).Content));
            }
            finally
            {
                // Recursive delete in finally removes the temp folder and the archive even when an
                // assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
