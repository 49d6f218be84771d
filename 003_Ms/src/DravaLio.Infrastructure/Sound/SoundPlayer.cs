/*
 * Plays a WAV file from the Sound folder under the application base directory; a missing or
 * unplayable file is logged instead of thrown.
 */
using System;
using System.IO;
using System.Runtime.Versioning;
using Abp.Dependency;
using Castle.Core.Logging;

namespace DravaLio.Infrastructure.Sound
{
    public class SoundPlayer : ISoundPlayer, ISingletonDependency
    {
        private readonly ILogger _logger;

        public SoundPlayer(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Marked Windows-only because System.Media.SoundPlayer works only on Windows.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public void Play(string fileName)
        {
            try
            {
                // fileName must include its extension; an absolute fileName makes Path.Combine
                // ignore the base folder.
                new System.Media.SoundPlayer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sound", fileName)).Play();
            }
            catch (Exception e)
            {
                _logger.Error($"播放声音{fileName}失败", e);
            }
        }
    }
}
