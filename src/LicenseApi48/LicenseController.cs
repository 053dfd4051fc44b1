/*
 * Keeps one tool's licensing state in the current user's registry and counts each module's items
 * and storage through CXmlQueries tables. Registry keys hang off a fixed prefix plus the tool
 * index, and tables are keyed by the tool and module short names with their indexes.
 * GetLicenceStatus and GetLicenseModel read stored states and persist an expiry once its day count
 * has passed. The item and storage methods read a module's limits from the registry, check the
 * table and update it. Request files are written encrypted to the desktop, and ActivateLicense
 * turns a returned license file into module keys, cleared tables and a Professional tool status.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LicenseApi
{
    /// <summary>
    /// Each instance is bound to one tool index and name, fixed at construction, and every registry
    /// path and table key below derives from them.
    /// </summary>
    public class LicenseController
    {

        private int m_nToolIndex;
        private string m_strToolName;
        private string m_strToolShortName;
        /// <summary>
        /// Registry identity of the tool: the fixed prefix with the tool index appended, so each
        /// index gets its own subkey under Software.
        /// </summary>
        private string m_strToolGuid;
        /// <summary>
        /// Tool key passed to CXmlQueries: the uppercase letters of the tool name plus the index,
        /// e.g. "My Tool" with index 3 gives "MT3".
        /// </summary>
        private string m_strToolShortNameWithId;

        public LicenseController(int nToolIndex, string strToolName)
        {
            m_nToolIndex = nToolIndex;
            m_strToolName = strToolName;

            m_strToolGuid = "70853DA720B04569A54E";
            m_strToolGuid = m_strToolGuid + nToolIndex.ToString();

            m_strToolShortName = GetShotName(strToolName);
            m_strToolShortNameWithId = m_strToolShortName + m_nToolIndex.ToString();
        }
        #region TOOL LICENSE

        /// <summary>
        /// On first use a Demo record is created with the current time and nDemoDays. A stored Demo
        /// is rechecked against its date on every call. Professional and DemoExpired are returned
        /// as stored, without a date check. Any exception, such as a missing Date value or a
        /// non-numeric DemoDays, yields DemoExpired.
        /// </summary>
        public ToolVersion GetLicenceStatus(int nDemoDays = 15)
        {
            try
            {
                string strSoftwareSubKey = @"Software\" + m_strToolGuid;
                ToolVersion toolVersion = ToolVersion.DemoExpired;
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(strSoftwareSubKey))
                {
                    object objToolStatus = rKey.GetValue("ToolStatus");
                    if (objToolStatus == null)
                    {
                        // The three values are written together and ToolStatus is read back, so a
                        // first run goes through the same check below as later runs.
                        rKey.SetValue("ToolStatus", ToolVersion.Demo.ToString());
                        rKey.SetValue("Date", DateTime.Now.ToString());
                        rKey.SetValue("DemoDays", nDemoDays.ToString());
                        objToolStatus = rKey.GetValue("ToolStatus");
                    }

                    object objDate = rKey.GetValue("Date");
                    object objDemoDays = rKey.GetValue("DemoDays");
                    if (objToolStatus != null)
                    {
                        toolVersion = ConvertStringEnum.ConvertStringToToolVersion(objToolStatus.ToString());
                        if (toolVersion == ToolVersion.Demo)
                        {

                            //Get Demo Days
                            DateTime dt = CDateTimeHelper.ParseOrDefault(objDate.ToString(), DateTime.Now);
                            if (CDateTimeHelper.AddDay(dt, Convert.ToInt32(objDemoDays)) <= DateTime.Now)
                            {
                                // Persisting the expired state means later calls return
                                // DemoExpired straight from the registry without comparing dates
                                // again.
                                rKey.SetValue("ToolStatus", ToolVersion.DemoExpired.ToString());
                                toolVersion = ToolVersion.DemoExpired;
                            }
                        }
                    }
                }
                return toolVersion;
            }
            catch (Exception)
            {
                return ToolVersion.DemoExpired;
            }
        }
        /// <summary>
        /// Marks the tool Professional. Its only caller is ActivateLicense, after a license has
        /// passed every check. Failures are swallowed.
        /// </summary>
        private void ActivateLicenceStatus()
        {
            try
            {
                string strSoftwareSubKey = @"Software\" + m_strToolGuid;
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(strSoftwareSubKey))
                {

                    rKey.SetValue("ToolStatus", ToolVersion.Professional.ToString());

                }

            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region MODULE LICENSE
        /// <summary>
        /// GetLicenseModel may itself write Expired back for an Active module whose days have run
        /// out. Any exception reads as NotSubscribed.
        /// </summary>
        public ModuleStatus GetModuleStatus(int nModuleIndex, string strModuleName)
        {
            try
            {
                string strModuleShortNameWithId = GetShotName(strModuleName) + nModuleIndex.ToString();
                ModuleLicenseModel model = GetLicenseModel(strModuleShortNameWithId);
                return model.Status;
            }
            catch (Exception)
            {
                return ModuleStatus.NotSubscribed;
            }
        }
        /// <summary>
        /// Adds ItemId to the module table with size 0 if it isn't there and the row count is below
        /// TotalItems. Module status and storage are not checked here. A module that is not Active
        /// has TotalItems 0, so any new item fails, because a row count of 0 is already &gt;= 0.
        /// Exceptions put their message in rstrError.
        /// </summary>
        public ItemStatus GetItemStatusOnAddItem(int nModuleIndex, string strModuleName, string ItemId, ref string rstrError)
        {
            try
            {
                string strModuleShortNameWithId = GetShotName(strModuleName) + nModuleIndex.ToString();
                ModuleLicenseModel licModel = GetLicenseModel(strModuleShortNameWithId);

                CXmlQueries queries = new CXmlQueries();
                // ReadItemSize returns -1 for an absent item, so any value from 0 up means the row
                // exists.
                if (queries.ReadItemSize(m_strToolShortNameWithId, strModuleShortNameWithId, ItemId) > -1)
                {
                    return ItemStatus.Exist;
                    //item already added
                }

                if (queries.GetRowCount(m_strToolShortNameWithId, strModuleShortNameWithId) >= licModel.TotalItems)
                {
                    return ItemStatus.Failed;
                    //Item count exeeded
                }
                queries.Insert(m_strToolShortNameWithId, strModuleShortNameWithId, ItemId, 0);
                return ItemStatus.Success;
            }
            catch (Exception ex)
            {
                rstrError = ex.Message;
                return ItemStatus.Failed;
            }
        }

        // Validates both item count and storage before adding the item
        public bool ValidateItemAndStorage(int nModuleIndex, string strModuleName, string ItemId, long storage, ref string rstrError)
        {
            try
            {
                // Storage is checked before the item count, so a request that breaks both limits
                // reports the storage error. The module's running storage total is kept on the
                // table's first row, not summed over items.
                string strModuleShortNameWithId = GetShotName(strModuleName) + nModuleIndex.ToString();
                ModuleLicenseModel licModel = GetLicenseModel(strModuleShortNameWithId);
                CXmlQueries queries = new CXmlQueries();

                if (queries.ReadItemSize(m_strToolShortNameWithId, strModuleShortNameWithId, ItemId) > -1)
                {
                    //item already added — no storage change
                    return true;
                }

                // Clamping to zero lets the first item in an empty table be measured from nothing
                // used.
                long usedStorage = Math.Max(0, queries.GetFirstRowStorage(m_strToolShortNameWithId, strModuleShortNameWithId)); // -1: module store still empty
                // Allowance of 10 MiB (10,485,760 bytes) over the licensed size. With lTotalSize
                // 50,000,000 and 55,000,000 used, adding 400,000 gives 55,400,000, which is under
                // 60,485,760, so it passes.
                long storageGrace = 10L * 1024 * 1024;
                if (usedStorage + storage > licModel.lTotalSize+ storageGrace)
                {
                    rstrError = "License storage limit exceeded.";
                    return false;
                }

                if (queries.GetRowCount(m_strToolShortNameWithId, strModuleShortNameWithId) >= licModel.TotalItems)
                {
                    rstrError = "License item limit exceeded.";
                    return false;
                }

                // On success the item row is recorded with size 0, and the module's first-row
                // total grows by storage.
                queries.Insert(m_strToolShortNameWithId, strModuleShortNameWithId, ItemId, 0);
                queries.UpdateFirstRowStorage(m_strToolShortNameWithId, strModuleShortNameWithId, usedStorage + storage);
                return true;
            }
            catch (Exception ex)
            {
                rstrError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Adds storage to one existing item's recorded size. It returns false when the item is
        /// absent, or when that size plus storage exceeds the licensed size plus the grace. Only
        /// this item's size is compared with the module limit, not the module total. Limit failures
        /// leave rstrError unchanged, and only exceptions set it.
        /// </summary>
        public bool UpdateStorage(int nModuleIndex, string strModuleName,string ItemId, long storage, ref string rstrError)
        {
            try
            {
                string strModuleShortNameWithId = GetShotName(strModuleName) + nModuleIndex.ToString();
                ModuleLicenseModel licModel = GetLicenseModel(strModuleShortNameWithId);

                CXmlQueries queries = new CXmlQueries();
                long ItemSize = queries.ReadItemSize(m_strToolShortNameWithId, strModuleShortNameWithId, ItemId);
                if (ItemSize == -1)
                {
                    return false;
                }

                long usedStorage = ItemSize;

                // 10 * 1024 * 1024 is 10,485,760, well inside int range, and it is widened to
                // long.
                long storageGrace = 10 * 1024 * 1024; // 10 MB grace
                if (usedStorage + storage > licModel.lTotalSize + storageGrace)
                {
                    return false;
                }

                queries.UpdateStorage(m_strToolShortNameWithId, strModuleShortNameWithId, ItemId,usedStorage + storage);
                return true;
            }
            catch (Exception ex)
            {
                rstrError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Overload without an item: it grows the module's first-row running total, the same
        /// counter that ValidateItemAndStorage keeps. Unlike that method, an empty table (-1)
        /// returns false instead of counting from zero.
        /// </summary>
        public bool UpdateStorage(int nModuleIndex, string strModuleName, long storage, ref string rstrError)
        {
            try
            {
                string strModuleShortNameWithId = GetShotName(strModuleName) + nModuleIndex.ToString();
                ModuleLicenseModel licModel = GetLicenseModel(strModuleShortNameWithId);

                CXmlQueries queries = new CXmlQueries();
                long usedStorage = queries.GetFirstRowStorage(m_strToolShortNameWithId, strModuleShortNameWithId);
                if (usedStorage == -1)
                {
                    return false;
                }

                long storageGrace = 10 * 1024 * 1024; // 10 MB grace
                if (usedStorage + storage > licModel.lTotalSize + storageGrace)
                {
                    return false;
                }

                queries.UpdateFirstRowStorage(m_strToolShortNameWithId, strModuleShortNameWithId, usedStorage + storage);
                return true;
            }
            catch (Exception ex)
            {
                rstrError = ex.Message;
                return false;
            }
        }
        #endregion

        #region ACTIVATE LICENSE

        /// <summary>
        /// The plaintext is newline-separated: LicStart, the machine GUID, the tool index, the
        /// entry count, then one tab-separated line per entry with the module index, name and
        /// pricing type, and LicEnd. With one entry that is six lines. The text is encrypted,
        /// written to "Licence request.req" on the desktop in place of any existing file, and made
        /// read-only. Returns the path, or an empty string on any failure.
        /// </summary>
        public string GenerateCustomLicenceRequest(List<SubscriptionRequestModel> request)
        {
            try
            {
                string strMachineGuid = GetMachineGuid();

                string strText = "LicStart" + '\n';
                strText += strMachineGuid;
                strText += '\n';
                strText += m_nToolIndex.ToString();
                strText += '\n';
                strText += request.Count.ToString();
                foreach (var item in request)
                {
                    strText += '\n';
                    //moduleIndex  + \t + ModuleName + \t + Pricing
                    strText += item.ModuleIndex.ToString() + '\t' + item.ModelName + '\t' + item.pricingType.ToString();
                }
                strText += '\n' + "LicEnd";

                string encryptedStr = CCryptoHelper.Encrypt(strText, "<license-file-password>");
                string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Licence request.req");
                // A previous write leaves the file read-only, so the attribute is cleared before
                // Delete.
                if (File.Exists(strPath))
                {
                    File.SetAttributes(strPath, FileAttributes.Normal);
                    File.Delete(strPath);
                }

                using (StreamWriter outputFile = new StreamWriter(strPath))
                {
                    outputFile.Write(encryptedStr, Encoding.UTF8);
                }
                File.SetAttributes(strPath, FileAttributes.ReadOnly);
                return strPath;
            }
            catch (Exception)
            {

                return "";
            }
        }
        /// <summary>
        /// Decrypts a request file in the format GenerateCustomLicenceRequest writes. Returns true
        /// only when the markers, the line count and every entry parse. Any exception, including a
        /// missing file or a bad number, returns false.
        /// </summary>
        private bool ReadLicenseRequest(string strPath)
        {
            try
            {
                string strText = "";
                File.SetAttributes(strPath, FileAttributes.Normal);
                using (StreamReader sr = new StreamReader(strPath))
                {
                    strText = sr.ReadToEnd();
                }

                Console.WriteLine(strText);
                string decryptedStr = CCryptoHelper.Decrypt(strText, "<license-file-password>");
                char[] delimiters = new char[] { '\n' };
                // RemoveEmptyEntries drops blank lines, so the count check below sees only
                // non-empty lines.
                string[] subStr = decryptedStr.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                if (subStr[0] != "LicStart" || subStr.Last() != "LicEnd")
                {
                    return false; //not a valid licence file
                }

                string strMachineGuid = subStr[1];
                int nToolId = Convert.ToInt32(subStr[2]);
                int nModels = Convert.ToInt32(subStr[3]);

                // The five fixed lines are the start marker, the machine GUID, the tool, the count
                // and the end marker, so two entries need exactly seven lines.
                if (subStr.Length != nModels + 5)
                {
                    return false;
                }

                List<SubscriptionRequestModel> request = new List<SubscriptionRequestModel>();
                for (int i = 4; i < 4 + nModels; i++)
                {
                    string strModel = subStr[i];
                    char[] subDelimiter = new char[] { '\t' };
                    // Each entry needs at least three tab-separated fields. Fewer throws on
                    // indexing, and that is caught as false.
                    string[] subModels = strModel.Split(subDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    SubscriptionRequestModel model = new SubscriptionRequestModel();
                    model.ModuleIndex = Convert.ToInt32(subModels[0]);
                    model.ModelName = subModels[1];
                    model.pricingType = ConvertStringEnum.ConvertStringToPricingType(subModels[2]);
                    request.Add(model);

                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Checks run in this order: parse, machine match, reuse, then tool match. The first
        /// failure returns false with its message before any registry or table change. After that,
        /// each module license is written and its table deleted, the license id is added to the
        /// history, and the tool is marked Professional. Read or parse exceptions give "Please
        /// provide a valid File."
        /// </summary>
        public bool ActivateLicense(string strPath, ref string strError)
        {
            try
            {
                string strText = "";
                File.SetAttributes(strPath, FileAttributes.Normal);
                using (StreamReader sr = new StreamReader(strPath))
                {
                    strText = sr.ReadToEnd();
                }

                GenerateLicenseModel generateLicense = GetGenerateLicenseModel(strText);

                // null covers decryption failure, bad markers, a wrong line count and bad entry
                // fields.
                if (generateLicense == null)
                {
                    strError = "Please provide a valid File.";
                    return false;
                }

                // The GUID comes from HKLM. If it can't be read it is an empty string, which only
                // matches a file carrying an empty machine id.
                if (GetMachineGuid() != generateLicense.MachineId)
                {
                    strError = "License is not valid for this machine.";
                    return false;
                }

                // Exact string comparison against every license id recorded in LicHistory.
                foreach (var item in GetActivatedLicenseKey())
                {
                    if (item == generateLicense.LicenseId)
                    {
                        strError = "License is already used.";
                        return false;
                    }
                }

                if (m_nToolIndex != generateLicense.ToolId)
                {
                    strError = "License is not valid for this tool.";
                    return false;
                }
                foreach (var item in generateLicense.moduleLicenses)
                {
                    string strRegistryError = "";
                    // The result of WriteModuleLicense is not checked, so the loop continues even
                    // if a module's registry write fails.
                    WriteModuleLicense(item, ref strRegistryError);
                    CXmlQueries queries = new CXmlQueries();
                    // Deleting the module's table resets its item rows and storage total, so the
                    // new limits start from zero usage.
                    queries.DeleteTable(m_strToolShortNameWithId, GetShotName(item.ModuleName) + item.ModuleIndex.ToString());
                }

                SetActivatedLicenseKey(generateLicense.LicenseId);
                ActivateLicenceStatus();
                return true;
            }
            catch
            {
                strError = "Please provide a valid File.";
                return false;
            }
        }
        /// <summary>
        /// The license file format is the request format with a license id line after LicStart,
        /// giving six fixed lines. Each entry has five tab-separated fields: index, name, item
        /// count, size and days. For example, three modules need nine lines. Returns null on bad
        /// markers, a count mismatch or any parse exception.
        /// </summary>
        private GenerateLicenseModel GetGenerateLicenseModel(string encryptString)
        {
            try
            {
                GenerateLicenseModel generateLicense = new GenerateLicenseModel();
                string decryptedStr = CCryptoHelper.Decrypt(encryptString, "<license-file-password>");
                char[] delimiters = new char[] { '\n' };
                string[] subStr = decryptedStr.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                if (subStr[0] != "LicStart" || subStr.Last() != "LicEnd")
                {
                    return null; //not a valid licence file
                }

                string strLicenseId = subStr[1];
                string strMachineGuid = subStr[2];
                int nToolId = Convert.ToInt32(subStr[3]);
                int nModels = Convert.ToInt32(subStr[4]);

                if (subStr.Length != nModels + 6)
                {
                    return null;
                }

                List<ModuleLicense> licenses = new List<ModuleLicense>();
                for (int i = 5; i < 5 + nModels; i++)
                {
                    string strModel = subStr[i];
                    char[] subDelimiter = new char[] { '\t' };
                    string[] subModels = strModel.Split(subDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    ModuleLicense moduleLicense = new ModuleLicense();
                    moduleLicense.ModuleIndex = Convert.ToInt32(subModels[0]);
                    moduleLicense.ModuleName = subModels[1];
                    moduleLicense.ItemCount = Convert.ToInt32(subModels[2]);
                    moduleLicense.Size = Convert.ToInt64(subModels[3]);
                    moduleLicense.TotalDays = Convert.ToInt32(subModels[4]);
                    licenses.Add(moduleLicense);

                }

                generateLicense.LicenseId = strLicenseId;
                generateLicense.MachineId = strMachineGuid;
                generateLicense.ToolId = nToolId;
                generateLicense.moduleLicenses = licenses;
                return generateLicense;
            }
            catch
            {
                //Not a valid file
            }
            return null;
        }
        /// <summary>
        /// Collects the data of every value under LicHistory, creating the subkey if it is absent.
        /// Value names are timestamps and the data are license ids. Any failure returns an empty
        /// list, which ActivateLicense treats as no earlier activations.
        /// </summary>
        private List<string> GetActivatedLicenseKey()
        {
            try
            {
                List<string> licenceKeys = new List<string>();
                string strSoftwareSubKey = @"Software\" + m_strToolGuid + "\\LicHistory";
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(strSoftwareSubKey))
                {
                    var names = rKey.GetValueNames();
                    if (names == null)
                    {
                        return licenceKeys;
                    }
                    foreach (var name in names)
                    {
                        licenceKeys.Add(rKey.GetValue(name).ToString());
                    }
                }
                return licenceKeys;
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }
        /// <summary>
        /// The value name is the current time as text. An activation whose timestamp text matches
        /// an existing name replaces that earlier entry. Errors are swallowed.
        /// </summary>
        private void SetActivatedLicenseKey(string strKey)
        {
            try
            {
                string strSoftwareSubKey = @"Software\" + m_strToolGuid + "\\LicHistory";
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(strSoftwareSubKey))
                {
                    rKey.SetValue(DateTime.Now.ToString(), strKey);
                }

            }
            catch (Exception)
            {

            }
        }
        #endregion
        #region COMMON

        /// <summary>
        /// Reads MachineGuid from the 64-bit view of HKLM. It is empty when the key or value is
        /// absent. Exceptions are not caught here, but both callers run it inside try.
        /// </summary>
        private string GetMachineGuid()
        {
            var hklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            var sub = hklm64.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return sub?.GetValue("MachineGuid")?.ToString() ?? string.Empty;
        }
        /// <summary>
        /// Keeps only the characters A–Z (codes 65 to 90) and drops lowercase letters, digits,
        /// spaces and everything else. "Mail Box 2" becomes "MB", and "MyBox" also becomes "MB", so
        /// different names can share a key. A null name throws and gives an empty string.
        /// </summary>
        public string GetShotName(string strName)
        {
            try
            {
                string strShortName = "";
                for (int i = 0; i < strName.Length; i++)
                {
                    if ((strName[i] >= 65) && (strName[i] < 65 + 26))
                    {
                        strShortName += strName[i];
                    }
                }
                strName = strShortName;

            }
            catch (Exception)
            {
                strName = "";
            }
            return strName;
        }

        /// <summary>
        /// Reads the module's subkey, creating it if needed. A missing ModuleStatus means
        /// NotSubscribed with zero limits. A stored Expired or other non-Active status also comes
        /// back with zero limits. Any exception, such as a missing Date, returns NotSubscribed.
        /// </summary>
        private ModuleLicenseModel GetLicenseModel(string strModuleShortNameWithId)
        {
            try
            {
                ModuleLicenseModel licModel = new ModuleLicenseModel();
                string strSoftwareSubKey = @"Software\" + m_strToolGuid + @"\" + strModuleShortNameWithId;
                licModel.Status = ModuleStatus.NotSubscribed;
                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(strSoftwareSubKey))
                {
                    object o = rKey.GetValue("ModuleStatus");

                    if (o != null)
                    {
                        licModel.Status = ConvertStringEnum.ConvertStringToModuleStatus(o.ToString());
                        if (licModel.Status == ModuleStatus.Active)
                        {
                            object date = rKey.GetValue("Date");
                            object days = rKey.GetValue("TotalDays");
                            object items = rKey.GetValue("TotalItems");
                            object size = rKey.GetValue("TotalSize");
                            DateTime dt = CDateTimeHelper.ParseOrDefault(date.ToString(), DateTime.Now);
                            if (CDateTimeHelper.AddDay(dt, Convert.ToInt32(days)) <= DateTime.Now)
                            {
                                licModel.Status = ModuleStatus.Expired;
                                // The persisted Expired means later calls skip this branch and
                                // return zero limits.
                                rKey.SetValue("ModuleStatus", licModel.Status.ToString());
                            }
                            // Still inside the Active branch, so the call that detects expiry
                            // returns the stored limits along with the Expired status.
                            licModel.DateCreated = dt;
                            licModel.TotalDays = Convert.ToInt32(days.ToString());
                            licModel.TotalItems = Convert.ToInt32(items.ToString());
                            licModel.lTotalSize = Convert.ToInt64(size.ToString());
                        }
                    }
                    return licModel;
                }
            }
            catch (Exception)
            {
                return new ModuleLicenseModel() { Status = ModuleStatus.NotSubscribed };
            }
        }
        /// <summary>
        /// Overwrites the module's values with Active, today's date at midnight, and the days, item
        /// and size limits. SetValue stores the DateTime and the long as text and the ints as
        /// DWORD, and the reader uses ToString and Convert, which handle both. Returns false with
        /// the message on failure.
        /// </summary>
        private bool WriteModuleLicense(ModuleLicense moduleLicense, ref string strError)
        {
            try
            {
                string strModuleShortNameWithId = GetShotName(moduleLicense.ModuleName) + moduleLicense.ModuleIndex.ToString();
                string strSoftwareSubKey = @"Software\" + m_strToolGuid + @"\" + strModuleShortNameWithId;

                using (RegistryKey rKey = Registry.CurrentUser.CreateSubKey(strSoftwareSubKey))
                {
                    rKey.SetValue("ModuleStatus", ModuleStatus.Active.ToString());
                    rKey.SetValue("Date", DateTime.Now.Date);
                    rKey.SetValue("TotalDays", moduleLicense.TotalDays);
                    rKey.SetValue("TotalItems", moduleLicense.ItemCount);
                    rKey.SetValue("TotalSize", moduleLicense.Size);
                }
                return true;
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// Checks, without writing anything, whether an existing item's recorded size plus storage
        /// stays within the licensed size plus 10 MiB. Returns false with no message when the item
        /// is absent, and with a message when the limit is exceeded. An exception sets rstrError,
        /// and the method then returns true.
        /// </summary>
        public bool isStorageAvailable(int nModuleIndex, string strModuleName, string ItemId, long storage, ref string rstrError)
        {
            bool hasStorage = true;
            long FileActualSize = 0;
            try
            {

                string strModuleShortNameWithId = GetShotName(strModuleName) + nModuleIndex.ToString();
                ModuleLicenseModel licModel = GetLicenseModel(strModuleShortNameWithId);

                CXmlQueries queries = new CXmlQueries();
                FileActualSize = queries.ReadItemSize(m_strToolShortNameWithId, strModuleShortNameWithId, ItemId);

                if (FileActualSize == -1)
                {
                    return false;
                }

                long storageGrace = 10 * 1024 * 1024;
                if (FileActualSize + storage > licModel.lTotalSize + storageGrace)
                {
                    rstrError = "License storage limit exceeded.";
                    return false;
                }

            }
            catch (Exception ex)
            {
                rstrError = "Error Reading Licence :" + ex.Message;
            }

            return hasStorage;

        }


        #endregion
    }




}
