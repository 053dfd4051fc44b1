/*
 * Holds a request model and string-to-enum converters that accept any letter case, trimming
 * whitespace and then surrounding double quotes, as found in a quoted JSON value. Each converter
 * returns a fixed default for blank input and a default for unrecognised text.
 */
using System;

namespace LicenseApi
{
    /// <summary>
    /// Carries a module index, a model name and a pricing type, with no behaviour of its own.
    /// </summary>
    public class SubscriptionRequestModel
    {
        public int ModuleIndex { get; set; }
        public string ModelName { get; set; }
        public PricingType pricingType { get; set; }
    }

    public class ConvertStringEnum 
    {
        /// <summary>
        /// 字符串转换到枚举PricingType
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static PricingType ConvertStringToPricingType(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return PricingType.Fixed;
            // Whitespace is trimmed before quotes, so "\"Fixed\"" becomes Fixed, but a value with
            // spaces inside the quotes keeps them and fails to match.
            var s = str.Trim().Trim('"');
            if (s.Equals("Fixed", StringComparison.OrdinalIgnoreCase)) return PricingType.Fixed;
            if (s.Equals("Account", StringComparison.OrdinalIgnoreCase)) return PricingType.Account;
            if (s.Equals("Storage", StringComparison.OrdinalIgnoreCase)) return PricingType.Storage;
            // Unlike the other converters, blank input gives Fixed while any other unknown text,
            // such as "Monthly", gives Storage_Account.
            return PricingType.Storage_Account;
        }
        /// <summary>
        /// 字符串转换到枚举ModuleStatus
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ModuleStatus ConvertStringToModuleStatus(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return ModuleStatus.NotSubscribed;
            var s = str.Trim().Trim('"');
            if (s.Equals("Active", StringComparison.OrdinalIgnoreCase)) return ModuleStatus.Active;
            if (s.Equals("Expired", StringComparison.OrdinalIgnoreCase)) return ModuleStatus.Expired;
            // Blank and unknown text both map to NotSubscribed.
            return ModuleStatus.NotSubscribed;
        }
        /// <summary>
        /// 字符串转换到枚举ToolVersion
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ToolVersion ConvertStringToToolVersion(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return ToolVersion.Demo;
            var s = str.Trim().Trim('"');
            if (s.Equals("Professional", StringComparison.OrdinalIgnoreCase)) return ToolVersion.Professional;
            if (s.Equals("DemoExpired", StringComparison.OrdinalIgnoreCase)) return ToolVersion.DemoExpired;

            // Unknown text, including "Demo" itself, falls through to Demo.
            return ToolVersion.Demo;
        }
        /// <summary>
        /// 字符串转换到枚举ItemStatus
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static ItemStatus ConvertStringToItemStatus(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return ItemStatus.Failed;
            var s = str.Trim().Trim('"');
            if (s.Equals("Success", StringComparison.OrdinalIgnoreCase)) return ItemStatus.Success;
            if (s.Equals("Exist", StringComparison.OrdinalIgnoreCase)) return ItemStatus.Exist;

            // Blank or unknown text is treated as Failed.
            return ItemStatus.Failed;
        }


    }
}
