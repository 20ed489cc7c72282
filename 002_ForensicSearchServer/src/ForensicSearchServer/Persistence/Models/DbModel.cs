/*
 * Base class for table models. It supplies an integer Id plus CreatedOn and ModifiedOn, both set
 * to the current UTC time when an object is constructed. Its ToString lists every public property
 * as name:value, one per line.
 */
using System;
using System.Reflection;
using System.Text;

namespace ForensicSearchServer.Persistence.Models
{
    public abstract class DbModel
    {
        protected DbModel()
        {
            CreatedOn = ModifiedOn = DateTime.UtcNow;
        }

        public int Id { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();
            PropertyInfo[] props = GetType().GetProperties();
            foreach (PropertyInfo prop in props)
            {
                // A null value prints as nothing after the colon.
                buff.AppendLine(string.Format("{0}:{1}", prop.Name, prop.GetValue(this)));
            }
            return buff.ToString();
        }
    }
}
