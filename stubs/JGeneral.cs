// Stand-in for the maker's general library JGeneral (not available): only the members that
// YlfnBusiness calls, written from those calls.
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace JGeneral
{
    public static class StatusCode
    {
        public const string _200 = "200";
        public const string _400 = "400";
    }

    public static class JsonHelper
    {
        public static string SerializeObject(object o)
        {
            return JsonConvert.SerializeObject(o, new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss" });
        }
    }

    public static class JString
    {
        /// <summary>{"code":..,"msg":..,"name":data}; data is a JSON fragment, put in as it is.</summary>
        public static string CallBackCode(string code, string msg, string name, string data)
        {
            return "{\"code\":" + JsonConvert.ToString(code) + ",\"msg\":" + JsonConvert.ToString(msg ?? "")
                + "," + JsonConvert.ToString(name) + ":" + (string.IsNullOrEmpty(data) ? "\"\"" : data) + "}";
        }

        /// <summary>Makes a message plain text: no quotes, backslashes or line breaks.</summary>
        public static string ReplaceAll(this string s)
        {
            return Regex.Replace(s ?? "", "[\"'\\\\\r\n]+", " ").Trim();
        }

        public static string boolToCzfs(bool add)
        {
            return add ? "add" : "edit";
        }

        /// <summary>ISO text, or JavaScript's Date.toString() ("Sun Dec 13 2026 14:53:24 GMT+0800 (..)"), as local time.</summary>
        public static DateTime GMTToLocal(this string s)
        {
            Match m = Regex.Match(s ?? "", @"^\w{3} (\w{3} \d{1,2} \d{4} \d\d:\d\d:\d\d) GMT([+-]\d\d)(\d\d)");
            if (m.Success)
            {
                return DateTimeOffset.ParseExact(m.Groups[1].Value + " " + m.Groups[2].Value + ":" + m.Groups[3].Value,
                    "MMM d yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture).LocalDateTime;
            }
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>The area-code prefix an operator of level czyjb sees: 1 province, 2 city, 3 county, 4 town, else the whole code.</summary>
        public static string GetDqid_xq(int czyjb, string dqid)
        {
            int[] len = { 0, 2, 4, 6, 9 };
            dqid = dqid ?? "";
            return czyjb >= 1 && czyjb <= 4 && dqid.Length > len[czyjb] ? dqid.Substring(0, len[czyjb]) : dqid;
        }

        /// <summary>"yz": gestational age from start (last period) to end as "weeks+days" (n = weeks);
        /// otherwise age in whole years (n = years). text is empty when start is unset or after end.</summary>
        public static void GetYzNlYl(string type, DateTime start, DateTime end, ref string text, ref int n, ref string unit)
        {
            text = "";
            n = 0;
            if (start == DateTime.MinValue || start.Date > end.Date)
            {
                return;
            }
            if (type == "yz")
            {
                int days = (end.Date - start.Date).Days;
                n = days / 7;
                text = n + "+" + days % 7;
                unit = "周";
            }
            else
            {
                n = end.Year - start.Year - (end.Date < start.Date.AddYears(end.Year - start.Year) ? 1 : 0);
                text = n.ToString();
                unit = "岁";
            }
        }

        /// <summary>Saves a base64 image (data URL or bare) as upload/folder/sjid.ext under the web root and
        /// returns its URL from the site's root ("api/ylfn/upload/.." when the application is at /api/ylfn);
        /// any other string comes back unchanged.</summary>
        public static string Base64toHttpUrl(HttpRequest request, string data, string sjid, string folder)
        {
            Match m = Regex.Match(data ?? "", @"^data:image/(\w+);base64,(.*)$", RegexOptions.Singleline);
            string ext = m.Success ? m.Groups[1].Value.Replace("jpeg", "jpg") : "png";
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(m.Success ? m.Groups[2].Value : data);
            }
            catch (FormatException)
            {
                return data;
            }
            if (bytes.Length == 0)
            {
                return data;
            }
            string file = JDBGeneral.DbHelper.Setting("UploadFolder") + "/" + folder + "/" + sjid + "." + ext;
            string path = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return ((HttpRuntime.AppDomainAppVirtualPath ?? "").Trim('/') + "/" + file).TrimStart('/');
        }
    }
}
