/*
 * Contract for playing a sound file given only its file name.
 */
namespace DravaLio.Infrastructure.Sound
{
    public interface ISoundPlayer
    {
        /// <summary>
        ///     播放程序目录Sound文件夹下的声音文件
        /// </summary>
        void Play(string fileName);
    }
}
