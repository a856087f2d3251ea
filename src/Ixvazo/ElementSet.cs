/*
 * Groups three append-only lists under a name: FieldSpec entries, ElementRule references and
 * string notes. Each Add method appends in call order without checking for duplicates. Each getter
 * hands back the live list, so callers that change it change this object.
 */
#pragma warning restore 1591
namespace Ixvazo
{
    /// <summary>
    /// A type holds information about a composite definition.
    /// </summary>
    internal sealed class ElementSet : AtomBase
    {
        private string name = "";
        private ObjectList specs = new ObjectList();
        private ObjectList refs = new ObjectList();
        private ObjectList notes = new ObjectList();

        public ElementSet() : base() { }

        public ElementSet(string name) : base()
        {
            this.name = name;
        }

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// SefFile.AddSet keys the set by its name at the moment it is added, so renaming it
        /// afterwards does not move it to a new key in that table.
        /// </summary>
        public void SetName(string value)
        {
            name = value;
        }

        public ObjectList GetSpecs()
        {
            return specs;
        }

        public ObjectList GetRefs()
        {
            return refs;
        }

        public ObjectList GetNotes()
        {
            return notes;
        }

        public void AddSpec(FieldSpec spec)
        {
            specs.Add(spec);
        }

        public void AddRef(ElementRule rule)
        {
            refs.Add(rule);
        }

        public void AddNote(string note)
        {
            notes.Add(note);
        }
    }
}
