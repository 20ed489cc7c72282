using System;
using System.Text;
using System.Reflection;

namespace ForensicSearchServer.Persistence.Models
{
    /// <summary>
    /// Base for every stored row: the identity key plus creation and modification times.
    /// </summary>
    public abstract class DbModel
    {
        #region Constructors
        protected DbModel()
        {
            // Both times start as the same UTC instant and are set when the object is built, not
            // when it is saved.
            CreatedOn = ModifiedOn = DateTime.UtcNow;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lists every public property as "Name:Value" on its own line, for logging.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                sb.AppendLine(string.Format("{0}:{1}", property.Name, GetType().GetProperty(property.Name).GetValue(this)));
            }

            return sb.ToString();
        }

        #endregion

        #region DataBase Fields

        public int Id { get; set; }

        public System.DateTime CreatedOn { get; set; }

        public System.DateTime ModifiedOn { get; set; }

        #endregion
    }
}
