/*
 * Keeps a small XML table of items for each tool and module, each item holding an Id, an ItemName
 * and a StorageSize, in a data.xml file under the 32-bit system folder. Every public method builds
 * the file path, opens a machine-wide named mutex derived from that path, and waits for it. It
 * then loads or creates the document, reads or changes it, saves when something changed, and
 * releases the mutex in a finally block. Because the mutex is named after the file, processes
 * touching the same tool and module are serialised, while different modules do not block each
 * other. Read methods create an empty file when none exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace LicenseApi
{
    public class CXmlQueries
    {
        #region help methods
        /// <summary>
        /// 构造文件路径
        /// </summary>
        /// <param name="strTool"></param>
        /// <param name="strModule"></param>
        /// <returns></returns>
        private string GetFilePath(string strTool, string strModule)
        {
            // On 64-bit Windows SystemX86 resolves to the SysWOW64 folder and on 32-bit Windows to
            // System32; the tool and module names become nested subfolders.
            string path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.SystemX86),
                "SW",
                strTool,
                strModule
            );

            // CreateDirectory does nothing when the folder already exists, so every call can run
            // it without checking first.
            Directory.CreateDirectory(path); // 确保已创建目录

            return Path.Combine(path, "data.xml");
        }

        /// <summary>
        /// 使用跨进程互斥锁
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private Mutex GetMutex(string filePath)
        {
            // Backslashes and colons are replaced so the whole path becomes one name after the
            // Global\ prefix, which makes the mutex visible across sessions; for example
            // C:\x\data.xml gives Global\XMLDB_C__x_data.xml.
            string mutexName = "Global\\XMLDB_" + filePath.Replace("\\", "_").Replace(":", "_");
            // Passing false means the mutex is not owned on creation; callers acquire it with
            // WaitOne and must release it on the same thread.
            return new Mutex(false, mutexName);
        }

        /// <summary>
        /// 读取当前模块下的系统信息
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private XDocument LoadOrCreate(string filePath)
        {
            // A missing file is replaced by an empty Items root and saved at once, so later calls
            // find a file; this runs inside the caller's mutex.
            if (!File.Exists(filePath))
            {
                XDocument doc = new XDocument(new XElement("Items"));
                doc.Save(filePath);
                return doc;
            }
            return XDocument.Load(filePath);
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// 插入数据
        /// </summary>
        /// <param name="strTool">软件名</param>
        /// <param name="strModule">模块</param>
        /// <param name="strItemName">文件/文件夹名</param>
        /// <param name="size">空间大小</param>
        public void Insert(string strTool, string strModule, string strItemName, long size)
        {
            string file = GetFilePath(strTool, strModule);
            using (var mutex = GetMutex(file))
            {
                try
                {
                    mutex.WaitOne();
                    var doc = LoadOrCreate(file);

                    // The string cast yields null for an item without ItemName, and the comparison
                    // is ordinal and case-sensitive, so only an exact name matches and the first
                    // match wins.
                    var existing = doc.Root.Elements("Item")
                        .FirstOrDefault(x => (string)x.Element("ItemName") == strItemName);

                    if (existing != null)
                    {
                        // 已存在则更新存储大小
                        existing.Element("StorageSize").Value = size.ToString();
                    }
                    else
                    {
                        // Items without an Id count as 0, and DefaultIfEmpty makes an empty table
                        // start at 1; with Ids 1 and 3 the new item gets 4, so Ids freed by Delete
                        // are not reused.
                        int nextId = doc.Root.Elements("Item").Select(x => ((int?)x.Element("Id")).GetValueOrDefault()).DefaultIfEmpty(0).Max() + 1;
                        doc.Root.Add(new XElement("Item",
                            new XElement("Id", nextId),
                            new XElement("ItemName", strItemName),
                            new XElement("StorageSize", size)
                        ));
                    }
                    // Saving happens in both branches, so the upsert is on disk before the mutex
                    // is released.
                    doc.Save(file);
                }
                finally
                {
                    // ReleaseMutex runs in finally so that an exception while loading or saving
                    // does not leave the mutex held by this thread.
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="strTool"></param>
        /// <param name="strModule"></param>
        /// <param name="strItemName"></param>
        /// <returns></returns>
        public long ReadItemSize(string strTool, string strModule, string strItemName)
        {
            string file = GetFilePath(strTool, strModule);
            // -1 is returned when no item has the given name.
            long result = -1;

            using (var mutex = GetMutex(file))
            {
                try
                {
                    mutex.WaitOne();
                    var doc = LoadOrCreate(file);

                    var item = doc.Root.Elements("Item")
                        .FirstOrDefault(x => (string)x.Element("ItemName") == strItemName);
                    if (item != null)
                    {
                        // The explicit cast parses the element text as an XML long, so non-numeric
                        // text throws FormatException.
                        result = (long)item.Element("StorageSize");
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            return result;
        }

        /// <summary>
        /// 修改数据库 指定名称的存储空间大小
        /// </summary>
        /// <param name="strItemName"></param>
        /// <param name="size"></param>
        public void UpdateStorage(string strTool, string strModule, string strItemName, long size)
        {
            string file = GetFilePath(strTool, strModule);
            using (var mutex = GetMutex(file))
            {
                try
                {
                    mutex.WaitOne();
                    var doc = LoadOrCreate(file);

                    var item = doc.Root.Elements("Item")
                        .FirstOrDefault(x => (string)x.Element("ItemName") == strItemName);

                    // Unlike Insert, a missing name leaves the file unchanged and adds nothing.
                    if (item != null)
                    {
                        item.Element("StorageSize").Value = size.ToString();
                        doc.Save(file);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// 删除指定名称的记录
        /// </summary>
        /// <param name="strItemName"></param>
        public void Delete(string strTool, string strModule, string strItemName)
        {
            string file = GetFilePath(strTool, strModule);
            using (var mutex = GetMutex(file))
            {
                try
                {
                    mutex.WaitOne();
                    var doc = LoadOrCreate(file);

                    var item = doc.Root.Elements("Item")
                        .FirstOrDefault(x => (string)x.Element("ItemName") == strItemName);

                    if (item != null)
                    {
                        // Only the first item with the name is removed, and the file is saved only
                        // when something was removed.
                        item.Remove();
                        doc.Save(file);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// 删除整个表格
        /// </summary>
        public void DeleteTable(string strTool, string strModule)
        {
            string file = GetFilePath(strTool, strModule);
            using (var mutex = GetMutex(file))
            {
                try
                {
                    mutex.WaitOne();
                    // Only data.xml is removed; the folder made by GetFilePath stays, and the next
                    // call recreates an empty table.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        #endregion



        /// <summary>
        /// 判断数据库是否有数据   用于判断是否存在授权信息
        /// </summary>
        /// <returns></returns>
        public int GetRowCount(string strTool, string strModule)
        {
            string file = GetFilePath(strTool, strModule);
            // Zero covers both a freshly created empty file and an existing table whose items were
            // all deleted.
            int result = 0;

            using (var mutex = GetMutex(file))
            {
                try
                {
                    mutex.WaitOne();
                    var doc = LoadOrCreate(file);

                    // 统计所有 Item 节点数量
                    result = doc.Root.Elements("Item").Count();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            return result;
        }

        /// <summary>
        /// 读取第一行存储大小
        /// </summary>
        /// <returns></returns>
        public long GetFirstRowStorage(string strTool, string strModule)
        {
            string file = GetFilePath(strTool, strModule);
            long lStorage = -1;

            using (var mutex = GetMutex(file))
            {
                try
                {
                    mutex.WaitOne();
                    var doc = LoadOrCreate(file);

                    // 获取第一行数据
                    var firstRow = doc.Root.Elements("Item").OrderBy(x => (int)x.Element("Id")).FirstOrDefault();

                    // The first row is the item with the lowest Id, not the first in document
                    // order; -1 remains when the table has no items.
                    if (firstRow != null)
                    {
                        lStorage = (long)firstRow.Element("StorageSize");
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
            return lStorage;
        }

        /// <summary>
        /// 修改第一行存储大小
        /// </summary>
        /// <returns></returns>
        public void UpdateFirstRowStorage(string strTool, string strModule, long lStorage)
        {
            string file = GetFilePath(strTool, strModule);

            using (var mutex = GetMutex(file))
            {
                try
                {
                    mutex.WaitOne();
                    var doc = LoadOrCreate(file);

                    // 定位第一行记录
                    var firstRow = doc.Root.Elements("Item").OrderBy(x => (int)x.Element("Id")).FirstOrDefault();

                    // Uses the same lowest-Id rule as GetFirstRowStorage and saves only when a row
                    // exists, so an empty table is left untouched.
                    if (firstRow != null)
                    {
                        firstRow.Element("StorageSize").Value = lStorage.ToString();
                        doc.Save(file);
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
