// Stand-in for ADO's Field and Fields (COM library ADODB), as CDO's Configuration.Fields uses them:
// a field by name or position, its value, and Update, which puts the values written so far into effect.
using System;
using System.Collections.Generic;

namespace ADODB
{
    public class Field
    {
        internal object Committed;

        internal Field(string name) { Name = name; }

        public string Name { get; private set; }

        public object Value { get; set; }
    }

    public class Fields
    {
        private readonly List<Field> items = new List<Field>();

        /// <summary>A field by position (int) or by name (string); a name not yet held is added.</summary>
        public Field this[object Index]
        {
            get
            {
                if (Index is int)
                    return items[(int)Index];
                string name = Convert.ToString(Index);
                Field f = items.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (f == null)
                {
                    f = new Field(name);
                    items.Add(f);
                }
                return f;
            }
        }

        public int Count { get { return items.Count; } }

        public void Update()
        {
            foreach (Field f in items)
                f.Committed = f.Value;
        }

        /// <summary>The value put into effect by the last Update, or null.</summary>
        internal object Get(string name)
        {
            Field f = items.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            return f == null ? null : f.Committed;
        }
    }
}
