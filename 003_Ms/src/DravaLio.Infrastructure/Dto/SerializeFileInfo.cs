/*
 * Pairs a file path with its bytes before compression; both are set once in the constructor and
 * are read-only after, and the array is stored as given, not copied.
 */
using System;

namespace DravaLio.Infrastructure.Dto
{
    /// <summary>
    /// 压缩前序列化的文件(路径和内容)
    /// </summary>
    [Serializable]
    public class SerializeFileInfo
    {
        public SerializeFileInfo(string path, byte[] content)
        {
            Path = path;
            Content = content;
        }

        public string Path { get; }

        public byte[] Content { get; }
    }
}
