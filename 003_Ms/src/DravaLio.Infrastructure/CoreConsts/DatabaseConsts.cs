/*
 * Holds the database file path, computed once from the program folder rather than from the current
 * directory.
 */
using System;
using System.IO;

namespace DravaLio.Infrastructure.CoreConsts
{
    public static class DatabaseConsts
    {
        /// <summary>
        /// 本地数据库:程序目录下的App_Data/DravaLio.db
        /// </summary>
        public static readonly string DravaLioDbPath = Path.Combine(AppContext.BaseDirectory, "App_Data", "DravaLio.db");
    }
}
