/*
 * Holds the text of files a user supplied as expert knowledge; each item pairs a file's name,
 * extension and text with source and target culture names.
 */
using System.Collections.Generic;

namespace LANVELIO.AI.PrimeTranslate.Models
{
    internal class ExpertKnowledgeData
    {
        /// <summary>
        /// 存储用户上传的如CSV、JSON文本文件内容的列表。
        /// </summary>
        public List<UserFileItem> UserFiles { get; set; }

        public ExpertKnowledgeData()
        {
            // Starts empty so callers can add files at once without first creating the list.
            UserFiles = new List<UserFileItem>();
        }
    }

    /// <summary>
    /// 单个用户文件的内容。
    /// </summary>
    internal class UserFileItem
    {
        public string Extension { get; set; }

        public string TextData { get; set; }

        public string FileName { get; set; }

        public string SourceCultureName { get; set; }

        public string TargetCultureName { get; set; }
    }
}
