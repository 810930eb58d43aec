/*
 * Wraps one named HTTP cookie of the current ASP.NET request. Values are staged as strings in a
 * dictionary through SetValue. Save then copies them onto the cookie the request sent, or onto a
 * new one, sets domain, path and expiry, and appends the cookie to the response. Reads go the
 * other way: every typed getter calls GetObject, which looks the cookie up in the request, and
 * hands the raw value to Parser for conversion. An empty key stands for the cookie's single main
 * value and any other key for a named sub-value; getters read what the request carried, not what
 * has been staged.
 */
using System;
using System.Web;
using System.Globalization;
//--------自建類別MOD引用
using NorlaNix.Core.Tools;
using System.Collections.Generic;

namespace NorlaNix.Core.Web
{
    /// <summary>
    /// Instances touch HttpContext.Current when constructed, in Save and in every read, so they can
    /// only be used while a request is being processed.
    /// </summary>
    public class NorlaNixCookie
    {
        private string _cookieName;
        private string _cookieDomain;
        private string _cookiePath;
        /// <summary>
        /// A value of zero or less leaves Expires unset in Save.
        /// </summary>
        private int _expirationMinutes;
        //儲存在cookie的值
        private Dictionary<string, string> _cookieValues = new Dictionary<string, string>();

        /// <summary>
        /// 表示HTTP cookie
        /// </summary>
        /// <param name="cookieName">cookie 的名稱</param>
        /// <param name="cookieDomain">cookie domain</param>
        /// <param name="cookiePath">cookie path</param>
        /// <param name="expirationMinutes">cookie 逾時分鐘數</param>
        public NorlaNixCookie(string cookieName, string cookieDomain = "", string cookiePath = "/", int expirationMinutes = 0)
        {
            _cookieName = cookieName;
            // The field initializer for _defaultCookieDomain has already run when this body
            // executes, so a null, empty or whitespace domain falls back to the host name of the
            // current request URL.
            _cookieDomain = string.IsNullOrWhiteSpace(cookieDomain) ? _defaultCookieDomain : cookieDomain;
            _cookiePath = cookiePath;
            _expirationMinutes = expirationMinutes;
        }
        // 串起主要網站 Cookie Domain
        private string _defaultCookieDomain = HttpContext.Current.Request.Url.Host;


        public void SetValue(string key, object value)
        {
            // The value is turned into a string at once, and a later call with the same key
            // overwrites it; a null value fails here when ToString is called on it.
            _cookieValues[key] = value.ToString();                    
        }
        public void Save()
        {
            // Starting from the cookie the request sent keeps its existing sub-values, so Save
            // only adds or overwrites the keys staged on this instance.
            HttpCookie cookie = HttpContext.Current.Request.Cookies[_cookieName];
            if (cookie == null) { cookie = new HttpCookie(_cookieName); }
            //.net Framework 4.0 domain 不能設 local
            if (_cookieDomain.IndexOf(".") >= 0)
            {
                // A domain without a dot, such as a bare host name like localhost, is never
                // assigned, which leaves the cookie scoped to the issuing host; a dotted domain
                // like a.b is set explicitly.
                cookie.Domain = _cookieDomain;
            }
            cookie.Path = _cookiePath;
            // With no positive minute count the cookie gets no Expires and stays a session cookie;
            // with 30 it expires 30 minutes after the server's local time now.
            if (_expirationMinutes > 0)
                cookie.Expires = DateTime.Now.AddMinutes(_expirationMinutes);

            string val;
            foreach (string key in _cookieValues.Keys)
            {
                val = _cookieValues[key];
                // The empty key maps to the cookie's whole value rather than to a named sub-value.
                if (string.IsNullOrEmpty(key))
                {
                    cookie.Value = val;
                }
                else
                {
                    cookie.Values[key] = val;
                }
            }
            // Nothing reaches the client until this line runs, so values staged with SetValue are
            // lost if Save is never called.
            HttpContext.Current.Response.AppendCookie(cookie);
        }


        private object GetObject(string key)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[_cookieName];

            // A missing cookie yields an empty string, while a present cookie without the
            // requested sub-key yields null from the Values collection; the getters pass either
            // result on unchanged.
            if (cookie == null)
                return string.Empty;
            else
            {
                if (string.IsNullOrEmpty(key))
                    return cookie.Value;
                else
                    return cookie.Values[key];
            }
        }
        /* Get String */
        public string GetString(string key)
        {
            // Convert.ToString turns a null result into an empty string, so this overload does not
            // return null even when the sub-key is absent.
            return Convert.ToString(GetObject(key));
        }
        public string GetString(string key, string defaultValue)
        {
            // Both the conversion and the use of the default are left to Parser; this class only
            // supplies the raw cookie value.
            return Parser.ToString(GetObject(key), defaultValue);
        }
        /* Get byte */
        public byte GetByte(string key)
        {
            return Parser.ToByte(GetObject(key));
        }
        public byte GetByte(string key, byte defaultValue)
        {
            return Parser.ToByte(GetObject(key), defaultValue);
        }
        /* Get int */
        public int GetInt32(string key)
        {
            return Parser.ToInt32(GetObject(key));
        }
        public int GetInt32(string key, int defaultValue)
        {
            return Parser.ToInt32(GetObject(key), defaultValue);
        }
        /* Get long */
        public long GetInt64(string key)
        {
            return Parser.ToInt64(GetObject(key));
        }
        public long GetInt64(string key, long defaultValue)
        {
            return Parser.ToInt64(GetObject(key), defaultValue);
        }
        /* Get decimal */
        public decimal GetDecimal(string key)
        {
            return Parser.ToDecimal(GetObject(key));
        }
        public decimal GetDecimal(string key, decimal defaultValue)
        {
            return Parser.ToDecimal(GetObject(key), defaultValue);
        }
        /// <summary>
        /// The culture overloads here and below hand the culture name or CultureInfo through to
        /// Parser unchanged alongside the raw value.
        /// </summary>
        public decimal GetDecimal(string key, string cultureName)
        {
            return Parser.ToDecimal(GetObject(key), cultureName);
        }
        public decimal GetDecimal(string key, string cultureName, decimal defaultValue)
        {
            return Parser.ToDecimal(GetObject(key), cultureName, defaultValue);
        }
        public decimal GetDecimal(string key, CultureInfo cultureInfo)
        {
            return Parser.ToDecimal(GetObject(key), cultureInfo);
        }
        public decimal GetDecimal(string key, CultureInfo cultureInfo, decimal defaultValue)
        {
            return Parser.ToDecimal(GetObject(key), cultureInfo, defaultValue);
        }
        /* Get float */
        public float GetFloat(string key)
        {
            return Parser.ToFloat(GetObject(key));
        }
        public float GetFloat(string key, float defaultValue)
        {
            return Parser.ToFloat(GetObject(key), defaultValue);
        }
        public float GetFloat(string key, CultureInfo cultureInfo)
        {
            return Parser.ToFloat(GetObject(key), cultureInfo);
        }
        public float GetFloat(string key, CultureInfo cultureInfo, float defaultValue)
        {
            return Parser.ToFloat(GetObject(key), cultureInfo, defaultValue);
        }
        public float GetFloat(string key, string cultureName)
        {
            return Parser.ToFloat(GetObject(key), cultureName);
        }
        public float GetFloat(string key, string cultureName, float defaultValue)
        {
            return Parser.ToFloat(GetObject(key), cultureName, defaultValue);
        }
        /* Get double */
        public double GetDouble(string key)
        {
            return Parser.ToDouble(GetObject(key));
        }
        public double GetDouble(string key, double defaultValue)
        {
            return Parser.ToDouble(GetObject(key), defaultValue);
        }
        public double GetDouble(string key, string cultureName)
        {
            return Parser.ToDouble(GetObject(key), cultureName);
        }
        public double GetDouble(string key, string cultureName, double defaultValue)
        {
            return Parser.ToDouble(GetObject(key), cultureName, defaultValue);
        }
        public double GetDouble(string key, CultureInfo cultureInfo)
        {
            return Parser.ToDouble(GetObject(key), cultureInfo);
        }
        public double GetDouble(string key, CultureInfo cultureInfo, double defaultValue)
        {
            return Parser.ToDouble(GetObject(key), cultureInfo, defaultValue);
        }
        /* Get bool */
        public bool GetBoolean(string key)
        {
            return Parser.ToBoolean(GetObject(key));
        }
        public bool GetBoolean(string key, bool defaultValue)
        {
            return Parser.ToBoolean(GetObject(key), defaultValue);
        }
        /* Get DateTime */
        public DateTime GetDateTime(string key)
        {
            // Date text is read from the cookie exactly as stored, so whatever string a caller
            // passed to SetValue must be one that Parser can read back.
            return Parser.ToDateTime(GetObject(key));
        }
        public DateTime GetDateTime(string key, DateTime defaultValue)
        {
            return Parser.ToDateTime(GetObject(key), defaultValue);
        }
        public DateTime GetDateTime(string key, string cultureName)
        {
            return Parser.ToDateTime(GetObject(key), cultureName);
        }
        public DateTime GetDateTime(string key, string cultureName, DateTime defaultValue)
        {
            return Parser.ToDateTime(GetObject(key), cultureName, defaultValue);
        }
        public DateTime GetDateTime(string key, CultureInfo cultureInfo)
        {
            return Parser.ToDateTime(GetObject(key), cultureInfo);
        }
        public DateTime GetDateTime(string key, CultureInfo cultureInfo, DateTime defaultValue)
        {
            return Parser.ToDateTime(GetObject(key), cultureInfo, defaultValue);
        }
        /* Get TimeSpan */
        public TimeSpan GetTimeSpan(string key)
        {
            // TimeSpan values, like every other type here, come back through Parser; this class
            // adds no checking of its own.
            return Parser.ToTimeSpan(GetObject(key));
        }
        public TimeSpan GetTimeSpan(string key, TimeSpan defaultValue)
        {
            return Parser.ToTimeSpan(GetObject(key), defaultValue);
        }
    }
}
