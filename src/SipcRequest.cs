/*
 * Collects the parts of a request before SipcConnection serializes it: one method header, headers
 * grouped by upper-cased name, and a text body. Instances come only from Create, which starts with
 * no headers and an empty body.
 */
using System;
using System.Collections.Generic;
using Windows.Data.Xml.Dom;

namespace DallaTor
{
    /// <summary>
    /// 主业务需要发送的请求，具体的协议文本由SipcConnection.SendPackage实现
    /// </summary>
    public sealed class SipcRequest
    {
        /// SipRequest
        private SipcRequest()
        {
            Headers = new Dictionary<string, SipcHeaderList>();
            Body = string.Empty;
            IsResponse = false;
        }

        /// 生成新的请求
        public static SipcRequest Create()
        {
            return new SipcRequest();
        }

        /// 添加请求内容
        public void AddMethodHeader(SipcMethodHeader method)
        {
            Method = method;
        }

        /// 添加头
        public void AddHeader(SipcHeader header)
        {
            // Null headers are ignored; headers with the same name are grouped into one list in
            // insertion order.
            if (header == null)
            {
                return;
            }

            if (Headers.ContainsKey(header.HeaderName) == false)
            {
                Headers.Add(header.HeaderName, SipcHeaderList.Create());
            }

            Headers[header.HeaderName].AddHeader(header);
        }

        /// 添加域
        public void AddBody(XmlDocument xml)
        {
            // The XML is stored as serialized text; any later AddBody call replaces it.
            Body = xml.GetXml();
        }
        
        /// 添加域
        public void AddBody(string value)
        {
            Body = value;
        }

        /// 添加域
        public void AddBody(byte[] buffer)
        {
            // Binary bodies are rejected: the method signals a debugger breakpoint, then throws
            // NotSupportedException.
            System.Diagnostics.Debugger.Break();
            throw new NotSupportedException();
        }
        
        /// 方法内容
        internal  SipcMethodHeader Method { get; private set; }
        
        /// 头列表
        internal Dictionary<string, SipcHeaderList> Headers { get; private set; }

        /// 域
        internal string Body { get; private set; }

        /// 是否为响应
        internal bool IsResponse { get; set; }
    }
}
