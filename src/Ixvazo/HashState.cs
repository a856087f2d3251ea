/*
 * Mutable record of public fields for hash routines: buffers, key, IV, counters and word arrays;
 * Initialized starts true and Index at -1.
 */
using System;
using System.Security.Cryptography;

namespace Ixvazo {
internal sealed class HashState {
	public byte[] Input;
    
	public byte[] Output;
    
	public byte[] Key;

	public byte[] Iv;

	public uint Counter;

	public int Length;

    public ulong LowWord;    
    
	public ulong HighWord;

	public ulong[] WordsA;
        public ulong[] WordsB;
    
	public byte[] Tail;

	public uint[] Schedule;

	public int Rounds;

    public bool Initialized = true;
    
	public int Index = -1;

  	public HashState () {}
	}
}
