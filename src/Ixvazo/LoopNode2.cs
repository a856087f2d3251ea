namespace Ixvazo
{
    /// <summary>
    /// A schema loop with the default label "*"; its tag is taken from its first child.
    /// </summary>
    internal sealed class LoopNode2 : SchemaNode
    {

        public LoopNode2()
        {
            Reset(3);
            SetLabel("*");
        }

        /// <summary>
        /// Returns "" when the loop has no children.
        /// </summary>
        public override string GetTag()
        {
            if (IsGroupChild(0))
                return GetChildAsGroup(0).GetTag();
            else if (this.ChildCount() > 0)
                return GetChild(0).GetTag();
            return "";
        }

        public override string ToString()
        {
            // For tag "N1" with bounds 0 and 5, this gives "{ N1[0,5] }".
            return "{ " + (GetTag() + "[" + this.GetMinOccurs().ToString() + "," + GetMaxOccurs().ToString() + "] }");
        }

        public override XmlNode BuildXml()
        {
            // Create the xml representation of the loop.
            // The format is (roughly):
            // <loop name="pattern_name" minOccurs="minCount" maxOccurs="maxCount">
            //   <segment name="seg_name" minOccurs="minCount" maxOccurs="maxCount> // may be missing
            //   ......
            //   <loop name="sub_pattern_name" minOccurs="minCount" maxOccurs="maxCount"> // may be missing
            //   ......
            // </loop>

            ObjectList names = new ObjectList();
            names.Add(NodeFactory.CreateAttribute("name", GetLabel()));
            names.Add(NodeFactory.CreateIntAttribute("minOccurs", this.GetMinOccurs()));
            names.Add(NodeFactory.CreateIntAttribute("maxOccurs", GetMaxOccurs()));

            XmlNode root = NodeFactory.CreateNode("loop", names, "");
            AddXmlChildren(root);

            return root;
        }
    }
}
