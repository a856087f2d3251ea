/*
 * A plain data holder whose string fields start empty and whose Enabled flag starts true.
 */
namespace talvoria {
    internal sealed class CommandEntry {
        public long Size;
        public RCD Input;
        public bool Flag;
        public bool Enabled = true;
        public string Text = "";
        public string Extra = "";
        public string Name = "";
        public string Value = "";  
        public CommandEntry() {} 
    }
}
