/*
 * Parses an XML string into a DataSet, letting ReadXml infer tables and columns from the elements.
 * Null, empty or malformed input throws, and that is logged and turned into null rather than a
 * partly filled DataSet.
 */
using log4net;
using System;
using System.Data;
using System.IO;

namespace Elrivio.Comm
{
    /// <summary>
    /// 数据转换
    /// </summary>
    public static class ConvertDataTable
    {
        /// <summary>
        /// log4net
        /// </summary>
        private static ILog logger = LogManager.GetLogger(typeof(ConvertDataTable));

        /// <summary>
        /// XML 转为 DataSet，失败返回 null
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static DataSet ConvertXMLToDataSet(string xml)
        {
            try
            {
                DataSet ds = new DataSet();
                using (StringReader reader = new StringReader(xml))
                {
                    ds.ReadXml(reader);
                }
                return ds;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }
    }
}
