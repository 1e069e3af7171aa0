using System;
using System.Collections.Generic;
using System.Globalization;

namespace PlusWorkflowExport
{
    /// <summary>
    /// State of one export run: the archive connection, the class found by InitExport and the
    /// maps between capture fields and archive indexes.
    /// </summary>
    public class PlusWorkflowRSData
    {
        public String wsdl;
        public String className;
        public String tempPath;
        public String userName;
        public String password;
        public String classId;

        /// <summary>
        /// Index name -> index id.
        /// </summary>
        public Dictionary<String, String> dicPlusWorkflowFieldsMapping = new Dictionary<String, String>();

        /// <summary>
        /// Index name -> index type.
        /// </summary>
        public Dictionary<String, String> dicPlusWorkflowFieldsTypes = new Dictionary<String, String>();

        /// <summary>
        /// Field full name -> index name.
        /// </summary>
        public Dictionary<String, String> dicFlexiPlusWorkflowFieldsMapping = new Dictionary<String, String>();

        /// <summary>
        /// Field full name -> field text.
        /// </summary>
        public Dictionary<String, String> dicFlexiFieldsValues = new Dictionary<String, String>();

        private static readonly String[] dateFormats = { "d.M.yyyy", "d-M-yyyy", "d/M/yyyy", "yyyy-M-d", "yyyy.M.d", "yyyy/M/d" };

        /// <summary>
        /// Reads a day-first or year-first date written with '.', '-' or '/' and returns it as
        /// yyyy-MM-dd; a value that is no such date throws FormatException.
        /// </summary>
        public String guessDate(String value)
        {
            return DateTime.ParseExact(value.Trim(), dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString("yyyy-MM-dd");
        }
    }
}
