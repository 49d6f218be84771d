/*
 * Collects each top-level .log file in a directory, sorted by path, into an ArrayList of
 * SerializeFileInfo objects built from the file path and its bytes. It binary-serializes that list
 * into memory and writes it gzip-compressed to the target file. Compress builds the payload and
 * CreateCompressFile streams it into the gzip output, so the memory stream must be rewound between
 * the two.
 */
using System;
using System.Collections;
using System.IO;
using DravaLio.Infrastructure.Dto;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DravaLio.Infrastructure.Func
{
    public class GZipCompress
    {
        //压缩文件夹下所有.log文件
        public static void Compress(string dirPath, string fileName)
        {
            //先序列化文件，再压缩
            ArrayList arrays = new ArrayList();
            // Subdirectories are not searched, and with no matches an empty list is still
            // serialized and compressed.
            string[] fils = Directory.GetFiles(dirPath, "*.log");
            // Sorting the full paths gives a deterministic entry order across runs.
            Array.Sort(fils);
            foreach (string file in fils)
            {
                //打开一个文件并返回一个文件流
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    //初始化文件缓存
                    byte[] buffer = new byte[stream.Length];

                    //读出文件流信息写入文件缓存
                    stream.Read(buffer, 0, buffer.Length);

                    //初始化到存储相关结构
                    var fileInfo = new SerializeFileInfo(file, buffer);

                    //将文件存储到arraylist序列列表中
                    arrays.Add(fileInfo);
                }
            }

            IFormatter formatter = new BinaryFormatter();
            using (Stream stream = new MemoryStream())
            {
                formatter.Serialize(stream, arrays);
                // Serialize leaves the position at the end, so without rewinding
                // CreateCompressFile would read zero bytes and write an empty gzip stream.
                stream.Position = 0;
                CreateCompressFile(stream, fileName);
            }
        }

        private static void CreateCompressFile(Stream source, string destinationName)
        {
            //打开一个文件流，并以指定文件名写入
            using (Stream destination = new FileStream(destinationName, FileMode.Create, FileAccess.Write))
            {
                //创建一个Gzip压缩流
                using (GZipStream output = new GZipStream(destination, CompressionMode.Compress))
                {
                    // The source is copied in 4096-byte chunks until Read returns 0; for example,
                    // 10000 bytes are read as 4096, 4096, 1808, then 0.
                    var buffer = new byte[4096];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        output.Write(buffer, 0, read);
                    }
                }
            }
        }
    }
}
