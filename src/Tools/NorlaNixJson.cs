using System;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
namespace NorlaNix.Core.Tools
{
    /// <summary>
    /// 允許應用程式使用 Script Serialization 序列化和還原 JavaScript Object Notation (JSON) 字串。
    /// </summary>
    public static class NorlaNixJson
    {
        /// <summary>
        /// 取得xml的Json String 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToJsonString(this System.Xml.XmlDocument obj)
        {
            return JsonConvert.SerializeXmlNode(obj);
        }
        /// <summary>
        /// 將指定的 JSON 字串轉換成指定型別的物件。
        /// </summary>
        /// <typeparam name="T">所傳回之物件的型別。</typeparam>
        /// <param name="json">要還原序列化的 JSON 字串。</param>
        /// <returns>JSON值</returns>
        public static T FromJsonString<T>(string json)
        {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }
}
