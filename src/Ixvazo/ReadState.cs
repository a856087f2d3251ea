/*
 * Holds an integer index fixed at construction and an enabled flag that can be set later, each
 * exposed through getters.
 */
namespace Ixvazo{
    internal sealed class ReadState
    {
        public int GetIndex(){
            return Index;}
        public bool IsEnabled(){
            return Enabled;}
        internal int Index;
        internal bool Enabled;
        internal ReadState(int a){
            Index = a;}
        public void  SetEnabled(bool a){
            Enabled = a;
        }
    }
}
