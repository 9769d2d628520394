/*
 * Shared helpers: reading typed fields from Firestore snapshots with defaults, copying dictionary
 * entries onto public writable properties by reflection, converting between DateTime and Unix
 * milliseconds, turning a percentage-or-points string into an amount snapped to a step, and
 * sending a text message over HTTP. LoadDocumentObject and ParseData both pass each matching entry
 * through SetPropertyValue. The first logs a failing property and skips it. The second lets the
 * exception escape.
 */
using Google.Cloud.Firestore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace fenteTo
{
    class ClsUtil
    {        
        /// <summary>
        /// Returns defval only when the field is absent; a present field is read as a string
        /// through GetValue.
        /// </summary>
        internal static string FSGetString(DocumentSnapshot doc, string field, string defval = "")
        {
            if (doc.ContainsField(field) == false) return defval;
            return doc.GetValue<string>(field);
        }
        internal static bool FSGetBoolean(DocumentSnapshot doc, string field, bool defval = false)
        {
            if (doc.ContainsField(field) == false) return defval;
            return doc.GetValue<bool>(field);
        }
        /// <summary>
        /// With incEmpty false, a null or empty value leaves the dictionary untouched; otherwise
        /// the entry is added or overwritten, so the dictionary may end up holding null.
        /// </summary>
        internal static void FSSetStringValue(Dictionary<string, object> obj, string field, string value, bool incEmpty)
        {
            if (string.IsNullOrEmpty(value) && incEmpty == false) return;
            obj[field] = value;
        }

        /// <summary>
        /// Keys with no matching public writable instance property are ignored, and an exception
        /// from one property is logged while the loop goes on with the rest.
        /// </summary>
        public static void LoadDocumentObject(object obj, Dictionary<string, object> umap)
        {
            var ptyList = obj.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            foreach (var pty in ptyList)
            {
                if (umap.ContainsKey(pty.Name) && pty.CanWrite)
                {
                    try
                    {
                        SetPropertyValue(obj, pty, umap[pty.Name]);
                    }
                    catch (Exception ex)
                    {
                        Global.AddInfo($"Failed set property {umap[pty.Name]} to {pty.Name}. Exception: {ex.Message}");
                    }
                }
            }
        }
        /// <summary>
        /// Enum targets are parsed from the value's text; if the value is not a string or names no
        /// member, the enum's zero value is used. Other targets go through Convert.ChangeType, so a
        /// long 5 becomes an int 5 on an int property, and a value that cannot convert throws.
        /// </summary>
        public static void SetPropertyValue(object obj, System.Reflection.PropertyInfo pi, object value)
        {
            var pty = pi.PropertyType;

            if (pty.IsEnum)
            {
                try
                {
                    value = Enum.Parse(pty, value as string);
                }
                catch
                {
                    value = Enum.ToObject(pty, 0);
                }
            }
            else
            {
                value = Convert.ChangeType(value, pty);
            }
            pi.SetValue(obj, value);
        }
        
        /// <summary>
        /// The returned DateTime holds UTC clock time; 0 gives midnight at the Unix epoch.
        /// </summary>
        internal static DateTime TimestampToDateTime(long timestamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime;
        }
        /// <summary>
        /// A DateTime whose Kind is Local or Unspecified is read as local time and shifted to UTC
        /// before the milliseconds are counted.
        /// </summary>
        internal static long DateTimeToTimestamp(DateTime dt)
        {
            return new DateTimeOffset(dt).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// A trailing '%' makes the rest a percentage of price: price 200 with "1.5%" gives 200 *
        /// 1.5 / 100 = 3. Without it the string is a fixed amount and price is ignored, so "5"
        /// gives 5. Parsing follows the current culture, and an empty string throws from Last().
        /// </summary>
        public static decimal PctOrPt(decimal price, string ratio_or_point)
        {
            if (ratio_or_point.Last() == '%')
            {
                decimal ratio = decimal.Parse(ratio_or_point.Substring(0, ratio_or_point.Length - 1));
                return price * ratio / 100.0M;
            }

            return decimal.Parse(ratio_or_point);
        }
        public static decimal PctOrPtR(decimal price, string ratio_or_point)
        {
            // Snaps the amount to the nearest whole unit, so 3.4 becomes 3.
            decimal minPoint = 1.0M;
            decimal value = ClsUtil.PctOrPt(price, ratio_or_point);
            return Round(value, minPoint);
        }
        /// <summary>
        /// Divides into steps, rounds, then scales back: 123.4 with step 0.5 gives 246.8, rounded
        /// to 247, times 0.5 is 123.5. Decimal Math.Round sends halves to even, so 2.5 with step 1
        /// gives 2; a zero step throws DivideByZeroException.
        /// </summary>
        public static decimal Round(decimal d, decimal minPoint) // nearest
        {
            return Math.Round(d / minPoint) * minPoint;
        }
        /// <summary>
        /// Same step scaling, but always up: 123.1 with step 0.5 gives 123.5.
        /// </summary>
        public static decimal Ceiling(decimal d, decimal minPoint)
        {
            return Math.Ceiling(d / minPoint) * minPoint;
        }
        /// <summary>
        /// Same step scaling, but always down: 123.4 with step 0.5 gives 123.0.
        /// </summary>
        public static decimal Floor(decimal d, decimal minPoint)
        {
            return Math.Floor(d / minPoint) * minPoint;
        }
        /// <summary>
        /// Same matching as LoadDocumentObject without the per-property catch, so the first
        /// conversion failure reaches the caller with earlier properties already set.
        /// </summary>
        internal static void ParseData(object obj, Dictionary<string, object> stmap)
        {
            var ptyList = obj.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            foreach (var pty in ptyList)
            {
                if (stmap.ContainsKey(pty.Name) && pty.CanWrite)
                {
                    SetPropertyValue(obj, pty, stmap[pty.Name]);
                }
            }
        }
        /// <summary>
        /// Prefixes the message with the packer and server ids, escapes it into the query string
        /// and sends a GET. The status is only logged, and any exception is logged and swallowed,
        /// so callers never see a failure.
        /// </summary>
        public static async Task TeleString(string info)
        {
            try
            {
                string url = "https://script.google.com/macros/s/YOUR_SCRIPT_ID";
                url += "/exec?say=";
                url += Uri.EscapeDataString($"[worker-{Global.auth.packerId}] {Global.auth.serverId} {info}");

                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(url);
                    Global.AddInfo($"Send CyperBot: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Global.AddInfo("TeleString failed. Exception: " + ex.Message);
            }
        }
    }
}
