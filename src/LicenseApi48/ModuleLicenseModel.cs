/*
 * Data shapes and enums used by the license controller: limits read back from the registry, module
 * entries parsed from a license file, the parsed file itself, and status enums whose names are
 * stored in the registry as text.
 */
using System;
using System.Collections.Generic;

namespace LicenseApi
{
    /// <summary>
    /// Left at its defaults, with zero limits, when a module is not Active.
    /// </summary>
    public class ModuleLicenseModel
    {
        public ModuleStatus Status { get; set; }
        public DateTime DateCreated { get; set; }
        public int TotalDays { get; set; }
        public int TotalItems { get; set; }
        public long lTotalSize { get; set; }
    }
    public class ModuleLicense
    {
        public int ModuleIndex { get; set; }
        public string ModuleName { get; set; }
        public int ItemCount { get; set; }
        public long Size { get; set; }
        public int TotalDays { get; set; }
    }

    public class GenerateLicenseModel
    {
        public string LicenseId { get; set; }
        public string MachineId { get; set; }
        public int ToolId { get; set; }
        public List<ModuleLicense> moduleLicenses { get; set; }
    }

    /// <summary>
    /// Members are written to the registry through ToString, so stored values depend on these
    /// names.
    /// </summary>
    public enum ModuleStatus
    {
        Active = 1,
        Expired = 2,
        NotSubscribed = 3
    }
    public enum ToolVersion
    {
        Demo = 1,
        DemoExpired = 2,
        Professional = 3
    }

    public enum ItemStatus
    {
        Success = 1,
        Exist = 2,
        Failed = 3
    }

    public enum PricingType
    {
        Fixed = 1,
        Storage = 2,
        Account = 3,
        Storage_Account = 4
    }
}
