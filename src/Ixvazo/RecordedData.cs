using System;

namespace Ixvazo{
    internal sealed class RecordedData : AtomBase
    {
        public RecordedData(string result, byte[] input, bool didMatch)
        {
            this.result = result;
            this.input_buffer = input;
            this.didMatch = didMatch;
        }
        public RecordedData()
        {
        }
        public string GetText(){
            return result;}
        public byte[] GetData(){
            return input_buffer;}
        public bool GetEnabled(){
            return didMatch;}
        /// <summary> Set the bytes that were processed
        /// </summary>
        public void  SetData(byte[] input){
            // The data is copied, so later changes to the caller's array do not show here.
            this.input_buffer = StringHelper.CopyBytes(input);}
        /// <summary> Set the returned flag
        /// </summary>
        public void  SetEnabled(bool mtch){
            this.didMatch = mtch;}
        /// <summary> Set the output result
        /// </summary>
        public void  SetText(string result){
            this.result = result;}
        /// <summary> Make a clone of the result.
        /// </summary>
        public override System.Object Clone()
        {
            // The copy is shallow: the clone shares the same data array.
            return this.MemberwiseClone();
        }
        
        /// <summary>
        /// Defaults are an empty string and an empty array, so a default instance never returns
        /// null.
        /// </summary>
        private string result = "";
        private byte[] input_buffer = new byte[0];
        private bool didMatch;
    }
}
