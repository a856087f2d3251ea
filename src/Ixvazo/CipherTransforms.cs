/*
 * Holds cipher transform classes and stream adapters that other code drives through
 * ICryptoTransform and Stream. Each cipher comes as a pair. The AeadEncryptor subclass overrides
 * ProcessEcbBlock and the CipherModeTransform subclass overrides ProcessBlock; both transform the
 * inherited block buffer in place after their constructor has built key material and set the
 * canReuse and multiBlock flags. CipherModeTransform supplies the chaining loops and the
 * final-block logic around that per-block step. AuthenticatedCipherBase's nested transforms wrap
 * an AuthenticatedCore state and hold back partial blocks between incremental calls,
 * StreamingCipherTransform forwards to a CngCipher, and the channel and multipart streams turn
 * byte-at-a-time sources into Stream objects.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Ixvazo
{
    /// <summary>
    /// Every loop here works through the inherited block and feedback buffers. Bytes are copied
    /// into block, the subclass's ProcessBlock transforms block in place, and the result is copied
    /// out. ProcessBlock therefore must read and write exactly blockSizeBytes bytes of block, and
    /// subclasses decide inside it whether the forward or reverse cipher runs.
    /// </summary>
    internal abstract class CipherModeTransform : SymmetricTransformBase
    {
        /// <summary>
        /// Every subclass in this file passes its IV array as the first argument and expands its
        /// own key separately in its constructor body.
        /// </summary>
        protected CipherModeTransform(byte[] rgbKey, int Feedback, int BS, CipherMode cp, PaddingMode pm, int nrFeedback)
            : base(rgbKey, Feedback, BS, cp, pm, nrFeedback)
        {
        }

        /// <summary>
        /// Each pass copies one whole block, transforms it and writes it out; feedback is neither
        /// read nor changed, so each output block depends only on its own input block. The loop
        /// takes a full block per pass, so it expects inputCount to be a multiple of
        /// blockSizeBytes: 24 bytes with 8-byte blocks runs three passes.
        /// </summary>
        protected override void EncryptCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
        {
            while (inputCount > 0)
            {
                Array.Copy(inputBuffer, inputOffset, block, 0, blockSizeBytes);
                inputOffset += blockSizeBytes;
                ProcessBlock();
                Array.Copy(block, 0, outputBuffer, outOffset, blockSizeBytes);
                outOffset += blockSizeBytes;
                inputCount -= blockSizeBytes;
            }
        }

        /// <summary>
        /// Chains through feedback, which holds the previous input block, or the starting value on
        /// the first block. Each input byte is copied into feedback before the output copy runs, so
        /// decoding into the same array at the same offset still chains from the original input
        /// bytes.
        /// </summary>
        protected override void DecryptCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
        {
            while (inputCount > 0)
            {
                Array.Copy(inputBuffer, inputOffset, block, 0, blockSizeBytes);
                ProcessBlock();
                for (var i = 0; i < blockSizeBytes; ++i)
                {
                    // The transformed block is combined with the previous input block, and the
                    // current input byte then replaces it, ready for the next block.
                    block[i] ^= feedback[i];
                    feedback[i] = inputBuffer[inputOffset++];
                }

                Array.Copy(block, 0, outputBuffer, outOffset, blockSizeBytes);
                outOffset += blockSizeBytes;
                inputCount -= blockSizeBytes;
            }
        }

        /// <summary>
        /// Starts from the saved feedback and calls ProcessBlock on the block it has just produced,
        /// so the keystream never depends on the data and the same routine serves both directions.
        /// The last chunk may be short: 10 bytes with 8-byte blocks uses 8 keystream bytes on the
        /// first pass and 2 of a fresh block on the second.
        /// </summary>
        protected override void EncryptOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
        {
            Array.Copy(feedback, 0, block, 0, blockSizeBytes);
            while (inputCount > 0)
            {
                ProcessBlock();
                var chunkLength = Math.Min(inputCount, blockSizeBytes);
                for (var i = 0; i < chunkLength; i++)
                {
                    outputBuffer[outOffset++] = (byte)(block[i] ^ inputBuffer[inputOffset++]);
                    inputCount--;
                }
            }

            // Saves the last keystream block so the next call continues the sequence; unused bytes
            // from a short final chunk are dropped, because the next call begins with a fresh
            // ProcessBlock.
            Array.Copy(block, 0, feedback, 0, blockSizeBytes);
        }

        /// <summary>
        /// Produces one output byte per ProcessBlock call, so an 8-byte block costs one full cipher
        /// call per byte. src keeps a copy of the register from before ProcessBlock overwrites
        /// block, because the shift below needs the old register contents.
        /// </summary>
        protected override void EncryptCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
        {
            Array.Copy(feedback, 0, block, 0, blockSizeBytes);
            var src = new byte[blockSizeBytes];
            while (inputCount > 0)
            {
                Array.Copy(block, 0, src, 0, blockSizeBytes);
                ProcessBlock();
                outputBuffer[outOffset++] = (byte)(block[0] ^ inputBuffer[inputOffset++]);
                inputCount--;
                // The shift writes the new last byte first and then copies src bytes 1 to n-1 over
                // positions 0 to n-2. Keeping this order keeps the last byte from being
                // overwritten.
                block[blockSizeBytes - 1] = block[0];
                Array.Copy(src, 1, block, 0, blockSizeBytes - 1);
            }

            Array.Copy(block, 0, feedback, 0, blockSizeBytes);
        }

        /// <summary>
        /// Same one-byte-per-call register as the encrypt side, but the byte shifted into the
        /// register is the input byte itself.
        /// </summary>
        protected override void DecryptCfb8(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
        {
            Array.Copy(feedback, 0, block, 0, blockSizeBytes);
            var src = new byte[blockSizeBytes];
            while (inputCount > 0)
            {
                Array.Copy(block, 0, src, 0, blockSizeBytes);
                ProcessBlock();

                // The output byte is computed before the input byte is stored, because the store
                // advances inputOffset.
                var value = (byte)(block[0] ^ inputBuffer[inputOffset]);
                block[blockSizeBytes - 1] = inputBuffer[inputOffset++];
                outputBuffer[outOffset++] = value;
                inputCount--;
                Array.Copy(src, 1, block, 0, blockSizeBytes - 1);
            }

            Array.Copy(block, 0, feedback, 0, blockSizeBytes);
        }

        /// <summary>
        /// Each ProcessBlock output gives up to a block of keystream. Input bytes overwrite
        /// block[i] as they are consumed, so after a full chunk block holds that input block and
        /// the next ProcessBlock runs on it.
        /// </summary>
        protected override void DecryptCfbStream(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outOffset)
        {
            Array.Copy(feedback, 0, block, 0, blockSizeBytes);
            while (inputCount > 0)
            {
                ProcessBlock();
                var chunkLength = Math.Min(inputCount, blockSizeBytes);
                for (var i = 0; i < chunkLength; i++)
                {
                    var inputByte = (byte)(block[i] ^ inputBuffer[inputOffset]);
                    block[i] = inputBuffer[inputOffset++];
                    outputBuffer[outOffset++] = inputByte;
                    inputCount--;
                }
            }

            // Whatever block holds after the last chunk becomes the starting register for the next
            // call.
            Array.Copy(block, 0, feedback, 0, blockSizeBytes);
        }

        /// <summary>
        /// Replaces block with a new array whenever length differs, so after a stream-mode final
        /// call with 5 bytes the shared block is 5 bytes long until another length is requested.
        /// </summary>
        protected override void ProcessSingleBlock(byte[] inputBuffer, int inputOffset, int length, byte[] outputBuffer, int outputOffset)
        {
            if (block == null || block.Length != length)
            {
                block = new byte[length];
            }

            Array.Copy(inputBuffer, inputOffset, block, 0, length);
            ProcessBlock();
            Array.Copy(block, 0, outputBuffer, outputOffset, length);
        }

        /// <summary>
        /// Decodes the held-back tail. The method reads lastBlocks and lastBlocksLength after
        /// TransformKeepingTail returns, so it relies on that call to leave the final full block
        /// and the partial block there.
        /// </summary>
        protected override byte[] DecryptCtsBlocks(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            var inputBuffer2 = new byte[inputCount + lastBlocksLength];
            var bulkLength = TransformKeepingTail(inputBuffer, inputOffset, inputCount, inputBuffer2, 0);
            // Needs more than one block in the tail; with 8-byte blocks a tail of exactly 8 bytes
            // throws here.
            if (lastBlocksLength <= blockSizeBytes)
            {
                throw new Exception("CTS require the cipher text to be longer than one block.");
            }

            var src = new byte[blockSizeBytes];
            // The current chaining value is kept in src because the next steps temporarily replace
            // feedback.
            Array.Copy(feedback, 0, src, 0, blockSizeBytes);
            // Feedback becomes the partial final block, zero-filled to a full block. Decoding the
            // full block against it gives plaintext bytes of the partial block at the front and
            // reusable cipher-output bytes at the back.
            Array.Copy(lastBlocks, blockSizeBytes, feedback, 0, lastBlocksLength - blockSizeBytes);
            for (var i = lastBlocksLength - blockSizeBytes; i < blockSizeBytes; i++)
            {
                feedback[i] = 0;
            }

            var data = new byte[blockSizeBytes];
            DecryptCbc(lastBlocks, 0, blockSizeBytes, data, 0);
            // Restores the original chaining value before the rebuilt block is decoded.
            Array.Copy(src, 0, feedback, 0, blockSizeBytes);
            var rebuiltBlock = new byte[blockSizeBytes];
            // The rebuilt block is the partial block's bytes followed by the back part of data.
            // With an 8-byte block and a 13-byte tail, it is 5 input bytes plus data[5..7].
            Array.Copy(lastBlocks, blockSizeBytes, rebuiltBlock, 0, lastBlocksLength - blockSizeBytes);
            Array.Copy(data, lastBlocksLength - blockSizeBytes, rebuiltBlock, lastBlocksLength - blockSizeBytes, 2 * blockSizeBytes - lastBlocksLength);
            var data2 = new byte[blockSizeBytes];
            DecryptCbc(rebuiltBlock, 0, blockSizeBytes, data2, 0);
            // Output order is the bulk bytes, then the rebuilt block's 8 bytes, then the first 5
            // bytes of data, giving bulkLength + 13 in the example.
            var plaintext = new byte[bulkLength + lastBlocksLength];
            Array.Copy(inputBuffer2, 0, plaintext, 0, bulkLength);
            Array.Copy(data2, 0, plaintext, bulkLength, data2.Length);
            Array.Copy(data, 0, plaintext, bulkLength + data2.Length, lastBlocksLength - blockSizeBytes);
            return plaintext;
        }

        /// <summary>
        /// Each pass transforms a copy of feedback rather than the data, then advances feedback
        /// with IncrementCounter. The keystream therefore depends only on the starting value and
        /// the number of passes. 20 bytes with 8-byte blocks run passes of 8, 8 and 4 bytes and
        /// advance the value three times, so the next call starts on a fresh block.
        /// </summary>
        protected override void EncryptCfbStream(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            while (inputCount > 0)
            {
                Array.Copy(feedback, 0, block, 0, blockSizeBytes);
                ProcessBlock();
                var chunkLength = blockSizeBytes;
                if (inputCount < blockSizeBytes)
                {
                    chunkLength = inputCount;
                }

                for (var i = 0; i < chunkLength; i++)
                {
                    outputBuffer[outputOffset++] = (byte)(block[i] ^ inputBuffer[inputOffset++]);
                }

                inputCount -= chunkLength;
                IncrementCounter(feedback);
            }
        }

        /// <summary>
        /// Empty hook; DecryptingTransform overrides it to reinitialize its authenticated state.
        /// </summary>
        public virtual void InitializeState(byte[] inputBuffer, byte[] outputBuffer, byte[] prevBytes, int inputOffset)
        {
        }

        /// <summary>
        /// Chooses one of three paths: stream mode, CTS, or block modes followed by padding
        /// removal.
        /// </summary>
        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            // Rejects ranges running past the array end, e.g. offset 10 with count 8 on a 16-byte
            // buffer.
            if (inputOffset + inputCount > inputBuffer.Length)
            {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }

            // Stream-mode ciphers transform the whole remainder as one block of inputCount bytes,
            // which resizes the shared block to that length.
            if (isStreamMode)
            {
                var streamOutput = new byte[inputCount];
                ProcessSingleBlock(inputBuffer, inputOffset, inputCount, streamOutput, 0);
                return streamOutput;
            }

            if (cipherMode == CipherMode.CTS)
            {
                return DecryptCtsBlocks(inputBuffer, inputOffset, inputCount);
            }

            // The length must be a whole number of blocks unless the mode is OFB, or CFB with no
            // padding. CBC with 20 bytes and 8-byte blocks throws, while OFB or unpadded CFB with
            // 20 bytes continues.
            if ((cipherMode != CipherMode.OFB && (cipherMode != CipherMode.CFB || paddingMode != PaddingMode.None)) && inputCount % blockSizeBytes != 0)
            {
                throw new Exception("Length must be a multiple of InputBlockSize.");
            }

            var transformed = new byte[inputCount];
            // TransformBlocks writes exactly inputCount bytes, and padding is cut from that array
            // afterwards.
            TransformBlocks(inputBuffer, inputOffset, inputCount, transformed, 0);
            // OFB output is returned untouched, whatever the padding mode.
            if (cipherMode != CipherMode.OFB)
            {
                var rawPadValue = 0;
                switch (paddingMode)
                {
                    case PaddingMode.Zeros:
                        // Counts trailing zero bytes, stopping at the array start, so all-zero
                        // output strips to an empty array. Trailing zeros that belong to the data
                        // are removed as well.
                        while (transformed.Length > rawPadValue && transformed[transformed.Length - (1 + rawPadValue)] == 0)
                        {
                            rawPadValue++;
                        }

                        break;
                    case PaddingMode.PKCS7:
                    case PaddingMode.ANSIX923:
                    case PaddingMode.ISO10126:
                        // The last byte gives the pad length: 3 on a 16-byte output keeps 13
                        // bytes.
                        rawPadValue = transformed[transformed.Length - 1];
                        break;
                }

                // Throws when the last byte claims more padding than there is output, e.g. 20 on
                // 16 bytes, which a wrong key tends to produce.
                if ((rawPadValue < 0) || (rawPadValue > transformed.Length))
                {
                    throw new CryptoException2("Invalid padding. This may be an indication that the key is incorrect.");
                }

                // A count of zero, which is what PaddingMode.None gives, leaves the output as it
                // is.
                if (rawPadValue > 0)
                {
                    var unpadded = new byte[transformed.Length - rawPadValue];
                    Array.Copy(transformed, 0, unpadded, 0, unpadded.Length);
                    transformed = unpadded;
                }
            }

            return transformed;
        }
    }

    internal sealed partial class DesEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// Builds a 32-word schedule from the key starting at byte 0. Block and feedback sizes are
        /// 8 bytes, and ProcessEcbBlock always runs the forward direction.
        /// </summary>
        internal DesEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            keySchedule = new uint[32];
            DesCore.ExpandKey(rgbKey, 0, keySchedule);
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            DesCore.EncryptBlock(block, keySchedule);
        }
    }

    internal sealed partial class DesModeTransform : CipherModeTransform
    {
        /// <summary>
        /// Same 32-word schedule as the ECB class; the direction is picked later in ProcessBlock.
        /// </summary>
        internal DesModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            keySchedule = new uint[32];
            DesCore.ExpandKey(rgbKey, 0, keySchedule);
            canReuse = true;
            multiBlock = true;
        }

        /// <summary>
        /// CFB and OFB need the forward cipher to make keystream in both directions; every other
        /// mode runs the reverse cipher here, so this class decodes in those modes.
        /// </summary>
        protected override void ProcessBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                DesCore.EncryptBlock(block, keySchedule);
                return;
            }

            DesCore.DecryptBlock(block, keySchedule);
        }
    }

    internal sealed partial class IdeaEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// Fills a 52-entry schedule from the key, and ProcessEcbBlock uses it directly.
        /// </summary>
        internal IdeaEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            keySchedule = new ushort[52];
            IdeaCore.ExpandKey(rgbKey, keySchedule);
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            IdeaCore.ProcessBlock(block, keySchedule);
        }
    }

    internal sealed partial class IdeaModeTransform : CipherModeTransform
    {
        /// <summary>
        /// The direction is fixed when the schedule is built: CFB and OFB get the forward schedule,
        /// other modes get ComputeDecryptionKey's result. ProcessBlock can therefore call the same
        /// routine unconditionally, but the mode must not change after construction.
        /// </summary>
        internal IdeaModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            keySchedule = new ushort[52];
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                IdeaCore.ExpandKey(rgbKey, keySchedule);
            }
            else
            {
                IdeaCore.ComputeDecryptionKey(rgbKey, keySchedule);
            }

            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessBlock()
        {
            IdeaCore.ProcessBlock(block, keySchedule);
        }
    }

    internal sealed partial class KeyedEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// LegacyCipherCore.ExpandKey returns the schedule array itself, so no size is fixed here.
        /// </summary>
        internal KeyedEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            keySchedule = LegacyCipherCore.ExpandKey(rgbKey);
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            LegacyCipherCore.EncryptBlock(block, keySchedule);
        }
    }

    internal sealed partial class KeyedModeTransform : CipherModeTransform
    {
        internal KeyedModeTransform(byte[] inKey, byte[] inIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(inIV, 8, 8, cp, pm, nrFeedback)
        {
            keySchedule = LegacyCipherCore.ExpandKey(inKey);
            canReuse = true;
            multiBlock = true;
        }

        /// <summary>
        /// Forward direction for CFB and OFB keystream, reverse otherwise, like the other mode
        /// classes.
        /// </summary>
        protected override void ProcessBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                LegacyCipherCore.EncryptBlock(block, keySchedule);
                return;
            }

            LegacyCipherCore.DecryptBlock(block, keySchedule);
        }
    }

    internal sealed partial class LegacyEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// The feedback size is fixed at 8 and the key seeds a KeystreamGenerator instead of a
        /// schedule. isStreamMode routes TransformFinalBlock through ProcessSingleBlock, so any
        /// final length is accepted.
        /// </summary>
        internal LegacyEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm) : base(rgbIV, 8, 8, cp, pm, 8)
        {
            keystream = new KeystreamGenerator();
            keystream.Seed(rgbKey);
            isStreamMode = true;
            canReuse = true;
            multiBlock = true;
        }

        /// <summary>
        /// Combines block with keystream through XorHelper.XorWithKeystream.
        /// </summary>
        protected override void ProcessEcbBlock()
        {
            XorHelper.XorWithKeystream(block, keystream);
        }
    }

    internal sealed partial class LegacyModeTransform : CipherModeTransform
    {
        /// <summary>
        /// Same seeding as the ECB class; stream mode means final blocks of any length go through
        /// ProcessSingleBlock.
        /// </summary>
        internal LegacyModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm) : base(rgbIV, 8, 8, cp, pm, 8)
        {
            keystream = new KeystreamGenerator();
            keystream.Seed(rgbKey);
            isStreamMode = true;
            canReuse = true;
            multiBlock = true;
        }

        /// <summary>
        /// Combines block with keystream through XorHelper.ApplyXor.
        /// </summary>
        protected override void ProcessBlock()
        {
            XorHelper.ApplyXor(block, keystream);
        }
    }

    internal sealed partial class RijndaelEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// blockSize and rounds are set to 16 and 10, then overwritten by cb and by the round count
        /// ExpandKey returns. The schedule in the third argument is the one EncryptBlock uses, and
        /// the array in the fourth is thrown away.
        /// </summary>
        internal RijndaelEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int cb, int nrFeedback) : base(rgbIV, cb, cb, cp, pm, nrFeedback)
        {
            keySchedule = new uint[120];
            blockSize = 16;
            rounds = 10;
            blockSize = cb;
            rounds = RijndaelCore.ExpandKey(rgbKey, cb, keySchedule, new uint[120]);
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            RijndaelCore.EncryptBlock(block, keySchedule, rounds, blockSize);
        }
    }

    internal sealed partial class RijndaelModeTransform : CipherModeTransform
    {
        /// <summary>
        /// Where keySchedule sits in the ExpandKey call picks the schedule that is kept: the third
        /// slot for CFB and OFB, which ProcessBlock uses with EncryptBlock, and the fourth slot
        /// otherwise, which it uses with DecryptBlock. Both paths take the round count from
        /// ExpandKey.
        /// </summary>
        internal RijndaelModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int cb, int nrFeedback) : base(rgbIV, cb, cb, cp, pm, nrFeedback)
        {
            keySchedule = new uint[120];
            blockSize = 16;
            rounds = 10;
            blockSize = cb;
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                rounds = RijndaelCore.ExpandKey(rgbKey, cb, keySchedule, new uint[120]);
            }
            else
            {
                rounds = RijndaelCore.ExpandKey(rgbKey, cb, new uint[120], keySchedule);
            }

            canReuse = true;
            multiBlock = true;
        }

        /// <summary>
        /// Must agree with the constructor's choice of schedule slot; changing cipherMode after
        /// construction would pair a schedule with the wrong routine.
        /// </summary>
        protected override void ProcessBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                RijndaelCore.EncryptBlock(block, keySchedule, rounds, blockSize);
                return;
            }

            RijndaelCore.DecryptBlock(block, keySchedule, rounds, blockSize);
        }
    }

    internal sealed partial class Block64EcbTransform : AeadEncryptor
    {
        /// <summary>
        /// Block, output and feedback sizes are all 64 here. The engine is set up from key, IV,
        /// tagSize, nb and lenBits, and stream mode lets final blocks have any length.
        /// </summary>
        internal Block64EcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, ulong tagSize, int nb, int lenBits) : base(rgbIV, 64, 64, cp, pm, 64)
        {
            engine = new Salsa20Engine();
            engine.Initialize(rgbKey, rgbIV, tagSize, nb, lenBits);
            isStreamMode = true;
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            engine.ApplyKeyStream(block);
        }
    }

    internal sealed partial class Block64ModeTransform : CipherModeTransform
    {
        /// <summary>
        /// Same engine setup as the ECB class; ProcessBlock calls Transform instead of
        /// ApplyKeyStream.
        /// </summary>
        internal Block64ModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, ulong tagSize, int nb, int lenBits) : base(rgbIV, 64, 64, cp, pm, 64)
        {
            engine = new Salsa20Engine();
            engine.Initialize(rgbKey, rgbIV, tagSize, nb, lenBits);
            isStreamMode = true;
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessBlock()
        {
            engine.Transform(block);
        }
    }

    internal sealed partial class VariableRoundEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// rounds is first set to 32 and then replaced by nb after the key words are loaded, so nb
        /// alone decides the round count passed to EncryptBlock.
        /// </summary>
        internal VariableRoundEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nb, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            keySchedule = new uint[4];
            rounds = 32;
            RoundBlockCipher.LoadKeyWords(rgbKey, keySchedule);
            rounds = nb;
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            RoundBlockCipher.EncryptBlock(block, keySchedule, rounds);
        }
    }

    internal sealed partial class VariableRoundModeTransform : CipherModeTransform
    {
        /// <summary>
        /// As in the ECB class, nb replaces the 32 default, and ProcessBlock picks the direction by
        /// mode.
        /// </summary>
        internal VariableRoundModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nb, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            keySchedule = new uint[4];
            rounds = 32;
            RoundBlockCipher.LoadKeyWords(rgbKey, keySchedule);
            rounds = nb;
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                RoundBlockCipher.EncryptBlock(block, keySchedule, rounds);
                return;
            }

            RoundBlockCipher.DecryptBlock(block, keySchedule, rounds);
        }
    }

    internal sealed partial class TripleDesEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// Three 32-word schedules are built from key offsets 0, 8 and 16 when the key is 24 bytes.
        /// Any other length reuses key1's array as key3, so a 16-byte key runs with schedules k1,
        /// k2, k1.
        /// </summary>
        internal TripleDesEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            key1 = new uint[32];
            key2 = new uint[32];
            key3 = new uint[32];
            DesCore.ExpandKey(rgbKey, 0, key1);
            DesCore.ExpandKey(rgbKey, 8, key2);
            if (rgbKey.Length == 24)
            {
                key3 = new uint[32];
                DesCore.ExpandKey(rgbKey, 16, key3);
            }
            else
            {
                // key3 now refers to the same array as key1, not a copy.
                key3 = key1;
            }

            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            Block64Transform.EncryptBlock64(block, key1, key2, key3);
        }
    }

    internal sealed partial class TripleDesModeTransform : CipherModeTransform
    {
        /// <summary>
        /// Same three-schedule setup as the ECB class; a 24-byte key gives three distinct
        /// schedules, any other length reuses the first.
        /// </summary>
        internal TripleDesModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            key1 = new uint[32];
            key2 = new uint[32];
            key3 = new uint[32];
            DesCore.ExpandKey(rgbKey, 0, key1);
            DesCore.ExpandKey(rgbKey, 8, key2);
            if (rgbKey.Length == 24)
            {
                key3 = new uint[32];
                DesCore.ExpandKey(rgbKey, 16, key3);
            }
            else
            {
                key3 = key1;
            }

            canReuse = true;
            multiBlock = true;
        }

        /// <summary>
        /// Forward three-schedule pass for CFB and OFB, reverse pass otherwise.
        /// </summary>
        protected override void ProcessBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                Block64Transform.EncryptBlock64(block, key1, key2, key3);
                return;
            }

            Block64Transform.DecryptBlock64(block, key1, key2, key3);
        }
    }

    internal sealed partial class Block16EcbTransform : AeadEncryptor
    {
        /// <summary>
        /// ExpandKey fills 40 round-key words and a 1024-word table; both are passed on each block
        /// call.
        /// </summary>
        internal Block16EcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 16, 16, cp, pm, nrFeedback)
        {
            roundKeys = new uint[40];
            sBoxes = new uint[1024];
            Block16Core.ExpandKey(rgbKey, roundKeys, sBoxes);
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            Block16Core.EncryptBlock(block, roundKeys, sBoxes);
        }
    }

    internal sealed partial class Block16ModeTransform : CipherModeTransform
    {
        internal Block16ModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, 16, 16, cp, pm, nrFeedback)
        {
            roundKeys = new uint[40];
            sBoxes = new uint[1024];
            Block16Core.ExpandKey(rgbKey, roundKeys, sBoxes);
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                Block16Core.EncryptBlock(block, roundKeys, sBoxes);
                return;
            }

            Block16Core.DecryptBlock(block, roundKeys, sBoxes);
        }
    }

    internal sealed partial class XteaEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// The base transform always works on 8-byte blocks, while the blockSize field is set to 32
        /// and then to cb and passed to TeaCore along with the rounds argument.
        /// </summary>
        internal XteaEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int cb, int rounds, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            key = new uint[4];
            blockSize = 32;
            TeaCore.LoadKey(rgbKey, key);
            blockSize = cb;
            this.rounds = rounds;
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            TeaCore.EncryptBlock(block, key, blockSize, rounds);
        }
    }

    internal sealed partial class XteaModeTransform : CipherModeTransform
    {
        /// <summary>
        /// Same setup as the ECB class; blockSize ends as cb and the base block stays 8 bytes.
        /// </summary>
        internal XteaModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int cb, int rounds, int nrFeedback) : base(rgbIV, 8, 8, cp, pm, nrFeedback)
        {
            key = new uint[4];
            blockSize = 32;
            TeaCore.LoadKey(rgbKey, key);
            blockSize = cb;
            this.rounds = rounds;
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                TeaCore.EncryptBlock(block, key, blockSize, rounds);
                return;
            }

            TeaCore.DecryptBlock(block, key, blockSize, rounds);
        }
    }

    internal sealed partial class VariableBlockEcbTransform : AeadEncryptor
    {
        /// <summary>
        /// The block and output sizes come from rgbIV.Length, so the IV's length sets the block
        /// size and rgbIV must not be null.
        /// </summary>
        internal VariableBlockEcbTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, rgbIV.Length, rgbIV.Length, cp, pm, nrFeedback)
        {
            key = new uint[4];
            VariableBlockCore.LoadKey(rgbKey, key);
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessEcbBlock()
        {
            VariableBlockCore.EncryptBlock(block, key);
        }
    }

    internal sealed partial class VariableBlockModeTransform : CipherModeTransform
    {
        /// <summary>
        /// As in the ECB class, the IV length sets the block size; the key is loaded into four
        /// words.
        /// </summary>
        internal VariableBlockModeTransform(byte[] rgbKey, byte[] rgbIV, CipherMode cp, PaddingMode pm, int nrFeedback) : base(rgbIV, rgbIV.Length, rgbIV.Length, cp, pm, nrFeedback)
        {
            key = new uint[4];
            VariableBlockCore.LoadKey(rgbKey, key);
            canReuse = true;
            multiBlock = true;
        }

        protected override void ProcessBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                VariableBlockCore.EncryptBlock(block, key);
                return;
            }

            VariableBlockCore.DecryptBlock(block, key);
        }
    }

    internal abstract partial class AuthenticatedCipherBase : AeadAlgorithm
    {
        private sealed partial class AuthenticatedTransform : ICryptoStream, ICryptoTransform, IDisposable
        {
            /// <summary>
            /// Sealed state turns off the carry-over of partial blocks and makes zero-length calls
            /// return an empty array without calling the core.
            /// </summary>
            public bool IsSealed()
            {
                return isSealed;
            }

            public void SetSealed(bool value)
            {
                isSealed = value;
            }

            /// <summary>
            /// Arguments land in Initialize by position: the IV as secret, GetAssociatedData() as
            /// tag, and as AAD either EmptyBytes when encrypting or the owner's GetTag() when
            /// decrypting.
            /// </summary>
            public AuthenticatedTransform(AuthenticatedCipherBase sym, bool encrypting)
            {
                owner = sym;
                this.encrypting = encrypting;
                if (encrypting)
                {
                    Initialize(sym.IV, sym.GetAssociatedData(), SecurityProvider.EmptyBytes, sym.GetTagLength());
                    return;
                }

                Initialize(sym.IV, sym.GetAssociatedData(), ((AeadAlgorithm)sym).GetTag(), sym.GetTagLength());
            }

            /// <summary>
            /// Sizes the native object buffer and replaces the core state; any failure disposes
            /// this transform and rethrows.
            /// </summary>
            private void Initialize(byte[] secret, byte[] tag, byte[] AAD, int tlen)
            {
                try
                {
                    var hash = AuthenticatedCore.GetProperty(owner.AlgorithmHandle, AuthenticatedCore.ObjectLengthProperty);
                    // Bytes 4 to 7 of the property value are read as a host-order Int32 to get the
                    // object buffer length.
                    var size = BitConverter.ToInt32(new[]
                    {
                        hash[4],
                        hash[5],
                        hash[6],
                        hash[7]
                    }, 0);
                    objectBuffer = new byte[size];
                    // An empty or null AAD argument becomes a zero-filled array of tlen/8 bytes,
                    // e.g. 16 bytes for a tlen of 128.
                    if (AAD == null || AAD.Length == 0)
                    {
                        AAD = new byte[tlen / 8];
                    }

                    // The old state is disposed before it is replaced, so Reinitialize does not
                    // leave the previous native state behind.
                    state.Dispose();
                    state = new AuthenticatedCore.CoreState(secret, tag, AAD, size);
                    // In CTR mode, unless sealed, the chain flag makes Process hold back partial
                    // blocks between calls.
                    if (owner.IsCtr && !isSealed)
                    {
                        state.Flags |= AuthenticatedCipherBase.ChainCallsFlag;
                    }
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Copies TagSize bytes from the unmanaged TagPointer into a new managed array on each
            /// call.
            /// </summary>
            public byte[] GetTag()
            {
                var tagBytes = new byte[state.TagSize];
                Marshal.Copy(state.TagPointer, tagBytes, 0, state.TagSize);
                return tagBytes;
            }

            public void SetAdditionalData(byte[] value)
            {
                state.SetAdditionalData(value);
            }

            public bool CanReuseTransform => false;

            public bool CanTransformMultipleBlocks => true;

            public int InputBlockSize => owner.BlockSize;

            public int OutputBlockSize => owner.BlockSize;

            /// <summary>
            /// Only CTR mode produces output here; other modes write nothing and return 0. The
            /// returned length can differ from inputCount: with a 128-bit block size, 20 bytes in
            /// gives 16 bytes out and 4 held for the next call.
            /// </summary>
            public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
            {
                if (owner.IsCtr)
                {
                    var processed = Process(inputBuffer, inputOffset, inputCount);
                    Array.Copy(processed, 0, outputBuffer, outputOffset, processed.Length);
                    return processed.Length;
                }

                return 0;
            }

            /// <summary>
            /// Runs once per initialization; later calls return an empty array until Reinitialize
            /// clears finalized.
            /// </summary>
            public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
            {
                if (finalized)
                {
                    return SecurityProvider.EmptyBytes;
                }

                finalized = true;
                // For GCM decryption, the expected tag length in bytes (GetTagLength()/8) must
                // match the tag the state holds, otherwise PgpException 2001 is thrown.
                if (!encrypting && owner.ChainingMode == AuthenticatedCore.GcmMode)
                {
                    var text = "Failed to decrypt: invalid cipher/tag.";
                    if (owner.GetTagLength() / 8 != GetTag().Length)
                    {
                        throw new PgpException(2001, text);
                    }
                }

                // Mark as final.
                state.Flags &= ~AuthenticatedCipherBase.ChainCallsFlag;
                return Process(inputBuffer, inputOffset, inputCount);
            }

            /// <summary>
            /// Shared by TransformBlock and TransformFinalBlock. It prepends bytes held from the
            /// previous call, holds back a new partial block while the chain flag is set, and
            /// passes a copy of exactly the range to process to the core.
            /// </summary>
            private byte[] Process(byte[] inputBuffer, int inputOffset, int inputCount)
            {
                if (!isSealed
                    && excessBytes != null
                    && excessBytes.Length != 0)
                {
                    // Merge leftover block to front of buffer
                    var merged = new byte[excessBytes.Length + inputCount];
                    DictionaryHelper.Copy(excessBytes, 0, merged, 0, excessBytes.Length);
                    DictionaryHelper.Copy(inputBuffer, inputOffset, merged, excessBytes.Length, inputCount);
                    excessBytes = null;
                    inputBuffer = merged;
                    inputOffset = 0;
                    inputCount = inputBuffer.Length;
                }

                byte[] data = null;
                try
                {
                    data = inputBuffer;
                    if ((state.Flags & AuthenticatedCipherBase.ChainCallsFlag) == AuthenticatedCipherBase.ChainCallsFlag)
                    {
                        // Keep leftover block for CTR mode to support incremental decryption.
                        var leftover = inputCount % (owner.BlockSize / 8);
                        if (leftover > 0)
                        {
                            inputCount -= leftover;
                            excessBytes = StringHelper.CopyRange(data, inputOffset + inputCount, leftover);
                        }
                    }

                    // A copy is made when the range doesn't cover the whole array, because the
                    // core calls take an array without an offset or count.
                    if (inputOffset > 0 || inputCount != inputBuffer.Length)
                    {
                        data = new byte[inputCount];
                        Array.Copy(inputBuffer, inputOffset, data, 0, data.Length);
                    }

                    // When sealed, an empty range returns EmptyBytes without calling the core.
                    return isSealed && inputCount == 0
                        ? SecurityProvider.EmptyBytes
                        : encrypting
                            ? AuthenticatedCore.Encrypt(owner.KeyHandle, data, objectBuffer, ref state)
                            : AuthenticatedCore.Decrypt(owner.KeyHandle, data, objectBuffer, ref state);
                }
                finally
                {
                    // Only the temporary copy is cleared; the caller's array is never wiped here.
                    if (data != inputBuffer)
                    {
                        // Wipe the temporary buffer to safeguard secrets in memory.
                        Array.Clear(data, 0, data.Length);
                    }
                }
            }

            ~AuthenticatedTransform()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Both the finalizer and Dispose() release the core state; disposing is not consulted.
            /// </summary>
            private void Dispose(bool disposing)
            {
                state.Dispose();
            }

            /// <summary>
            /// Clearing finalized first lets TransformFinalBlock run again on the new state, and
            /// the owner's tag length is updated afterwards.
            /// </summary>
            public void Reinitialize(byte[] secret, byte[] tag, byte[] AAD, int tlen)
            {
                finalized = false;
                Initialize(secret, tag, AAD, tlen);
                owner.SetTagLength(tlen);
            }
        }

        private sealed partial class EncryptingTransform : AeadEncryptor, ICryptoStream, ICryptoTransform, IDisposable
        {
            /// <summary>
            /// The base is set to CBC with no padding only to fill its fields; the real work goes
            /// to an inner AuthenticatedTransform in the encrypting direction, which takes its
            /// sealed flag from the owner at construction.
            /// </summary>
            public EncryptingTransform(AuthenticatedCipherBase sym) : base(sym.IV, sym.BlockSize, sym.BlockSize, CipherMode.CBC, PaddingMode.None, sym.FeedbackSize)
            {
                cryptoTransform = new AuthenticatedTransform(sym, true);
                isStreamMode = true;
                cryptoTransform.SetSealed(sym.IsSealed());
            }

            public bool IsSealedForEncrypt()
            {
                return cryptoTransform.IsSealed();
            }

            public void SetSealedForEncrypt(bool value)
            {
                cryptoTransform.SetSealed(value);
            }

            /// <summary>
            /// Reinitializes the inner transform with an empty AAD, which Initialize replaces with
            /// a zero array of tlen/8 bytes.
            /// </summary>
            public override void TransformBlockRaw(byte[] secret, byte[] tag, int tlen)
            {
                cryptoTransform.Reinitialize(secret, tag, SecurityProvider.EmptyBytes, tlen);
            }

            /// <summary>
            /// Passes the shared block through the inner TransformBlock in place; outside CTR that
            /// call writes nothing, so block is left as it was.
            /// </summary>
            protected override void ProcessEcbBlock()
            {
                cryptoTransform.TransformBlock(block, 0, block.Length, block, 0);
            }

            /// <summary>
            /// Skips the base class's padding logic; all final output, including bytes held from
            /// earlier calls, comes from the inner transform.
            /// </summary>
            public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
            {
                return cryptoTransform.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
            }

            public byte[] GetTag()
            {
                return cryptoTransform.GetTag();
            }

            public void SetAdditionalData(byte[] value)
            {
            }
        }

        private sealed partial class DecryptingTransform : CipherModeTransform, ICryptoStream, ICryptoTransform, IDisposable
        {
            /// <summary>
            /// Mirrors EncryptingTransform in the decrypting direction. The inner transform
            /// receives the owner's tag as its AAD argument.
            /// </summary>
            public DecryptingTransform(AuthenticatedCipherBase sym) : base(sym.IV, sym.BlockSize, sym.BlockSize, CipherMode.CBC, PaddingMode.None, sym.FeedbackSize)
            {
                cryptoTransform = new AuthenticatedTransform(sym, false);
                isStreamMode = true;
                cryptoTransform.SetSealed(sym.IsSealed());
            }

            public bool IsSealedForDecrypt()
            {
                return cryptoTransform.IsSealed();
            }

            public void SetSealedForDecrypt(bool value)
            {
                cryptoTransform.SetSealed(value);
            }

            /// <summary>
            /// Overrides the empty base hook, so callers holding a CipherModeTransform can
            /// reinitialize the authenticated state.
            /// </summary>
            public override void InitializeState(byte[] secret, byte[] tag, byte[] AAD, int tlen)
            {
                cryptoTransform.Reinitialize(secret, tag, AAD, tlen);
            }

            protected override void ProcessBlock()
            {
                cryptoTransform.TransformBlock(block, 0, block.Length, block, 0);
            }

            /// <summary>
            /// Padding checks in CipherModeTransform are bypassed; the inner transform's output is
            /// returned as is.
            /// </summary>
            public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
            {
                return cryptoTransform.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
            }

            /// <summary>
            /// The decrypting side exposes no tag; callers get NotSupportedException.
            /// </summary>
            public byte[] GetTag()
            {
                throw new NotSupportedException();
            }

            public void SetAdditionalData(byte[] value)
            {
                cryptoTransform.SetAdditionalData(value);
            }
        }
    }

    internal sealed partial class StreamingCipherTransform : ICryptoTransform, IDisposable
    {
        /// <summary>
        /// Reports 128 for both block sizes whatever cipher is configured.
        /// </summary>
        public int InputBlockSize => 128;

        public int OutputBlockSize => 128;

        public bool CanTransformMultipleBlocks => true;

        public bool CanReuseTransform => true;

        /// <summary>
        /// All cipher state lives in the CngCipher, initialized once with key, IV, direction, mode,
        /// padding and feedback size.
        /// </summary>
        public StreamingCipherTransform(byte[] inKey, byte[] inIV, bool fEncryption, CipherMode cipherMode, PaddingMode paddingMode, int feedbackSize)
        {
            cipher = new CngCipher();
            encrypting = fEncryption;
            cipher.Initialize(inKey, inIV, fEncryption, cipherMode, paddingMode, feedbackSize);
        }

        /// <summary>
        /// Passes false as the last argument, so padding stays for TransformFinalBlock; the return
        /// value is the byte count the cipher wrote.
        /// </summary>
        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            if (encrypting)
            {
                return cipher.Encrypt(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
            }

            return cipher.Decrypt(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            var written = 0;
            // Unpadded CFB input that isn't a multiple of the feedback size is zero-extended to
            // the next multiple, transformed, then cut back. Feedback 16 with 20 bytes transforms
            // 32 and returns 20; the written count is not used on this path.
            if (cipher.GetCipherMode() == CipherMode.CFB && cipher.GetPaddingMode() == PaddingMode.None)
            {
                var feedbackSize = cipher.GetFeedbackSize();
                if (inputCount % feedbackSize != 0)
                {
                    var padded = new byte[(inputCount / feedbackSize + 1) * feedbackSize];
                    Array.Copy(inputBuffer, inputOffset, padded, 0, inputCount);
                    var paddedOutput = new byte[padded.Length];
                    if (encrypting)
                    {
                        written = cipher.Encrypt(padded, 0, padded.Length, paddedOutput, 0, true);
                    }
                    else
                    {
                        written = cipher.Decrypt(padded, 0, padded.Length, paddedOutput, 0, true);
                    }

                    var truncated = new byte[inputCount];
                    Array.Copy(paddedOutput, 0, truncated, 0, inputCount);
                    return truncated;
                }
            }

            byte[] output;
            if (encrypting)
            {
                // Encryption leaves 16 spare bytes so padding fits; decryption output can only
                // shrink, so inputCount bytes are enough. The result is cut to the count actually
                // written.
                output = new byte[inputCount + 16];
                written = cipher.Encrypt(inputBuffer, inputOffset, inputCount, output, 0, true);
            }
            else
            {
                output = new byte[inputCount];
                written = cipher.Decrypt(inputBuffer, inputOffset, inputCount, output, 0, true);
            }

            var result = new byte[written];
            Array.Copy(output, 0, result, 0, written);
            return result;
        }

        /// <summary>
        /// Passes the length straight to the cipher's message block length setting.
        /// </summary>
        public void SetFeedbackSize(int iNLength)
        {
            cipher.SetMessageBlockLength(iNLength);
        }

        /// <summary>
        /// Moves the cipher to the given position through SetPosition.
        /// </summary>
        public void SetStreamPosition(long lECount)
        {
            cipher.SetPosition(lECount);
        }

        public void Dispose()
        {
            cipher.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    internal sealed partial class ChannelStreams
    {
        internal sealed partial class SpoolWriteStream : Stream
        {
            /// <summary>
            /// Writes go to the shared ChannelStreams one byte at a time; reading and seeking are
            /// not supported.
            /// </summary>
            public SpoolWriteStream(ChannelStreams a)
            {
                channel = a;
            }

            public void WriteByteInternal(int value)
            {
                channel.WriteByte(value);
            }

            /// <summary>
            /// Sends each byte through channel.WriteByte in order, so a write of n bytes makes n
            /// separate calls.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                for (var i = offset; i < offset + count; i++)
                {
                    WriteByteInternal(buffer[i]);
                }
            }

            public override bool CanRead => false;

            public override bool CanSeek => false;

            public override bool CanWrite => true;

            public override void Flush()
            {
            }

            public override long Length => channel.GetLength();

            /// <summary>
            /// Position reports the channel length, since writes only append and the write side
            /// keeps no position of its own.
            /// </summary>
            public override long Position
            {
                get => channel.GetLength();
                set => throw new NotSupportedException();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }
        }

        internal sealed partial class ReadableChannelStream : Stream
        {
            /// <summary>
            /// Reads pull one byte at a time from the shared channel until it returns a negative
            /// value.
            /// </summary>
            public ReadableChannelStream(ChannelStreams a)
            {
                channel = a;
            }

            public int ReadNextByte()
            {
                return channel.ReadByte();
            }

            /// <summary>
            /// Difference of channel length and position, cast to int.
            /// </summary>
            public int GetBytesRemaining()
            {
                return (int)(channel.GetLength() - channel.GetPosition());
            }

            /// <summary>
            /// Stops at the first negative byte, so a read near the end returns fewer than count
            /// bytes and a read at the end returns 0.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                var bytesRead = 0;
                for (var i = offset; i < offset + count; i++)
                {
                    var nextByte = ReadNextByte();
                    if (nextByte < 0)
                    {
                        break;
                    }

                    buffer[i] = (byte)nextByte;
                    bytesRead++;
                }

                return bytesRead;
            }

            public override bool CanRead => true;

            public override bool CanSeek => false;

            public override bool CanWrite => false;

            public override void Flush()
            {
            }

            public override long Length => channel.GetLength();

            public override long Position
            {
                // Position is the channel's readPosition, so it moves as bytes are read through
                // any path using that field.
                get => channel.readPosition;
                set => throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }
    }

    internal sealed partial class MultipartBodyStream : Stream
    {
        /// <summary>
        /// Starts with the message's current part, so the first part written comes from
        /// GetCurrentPart() and later parts come from the MIME part list starting at index 0.
        /// </summary>
        public MultipartBodyStream(SoapSecurityMessage fwa)
        {
            partIndex = -1;
            message = fwa;
            currentPart = message.GetCurrentPart();
            partIndex = -1;
            boundaryPosition = 0;
            boundary = "--" + message.GetBoundaryText();
        }

        /// <summary>
        /// A state machine returning one byte per call: the boundary text, then CR LF and a part's
        /// bytes followed by CR LF, repeated per part, and finally "--" and CR LF after the last
        /// boundary. Once finished it returns -1 on every call.
        /// </summary>
        public int ReadStateByte()
        {
            int result;
            switch (state)
            {
                case 0:
                    // Emits the boundary one character per call; once all are sent, it resets the
                    // index, moves to state 1 and recurses, so no call returns an empty result.
                    if (boundaryPosition >= 0 && boundaryPosition < boundary.Length)
                    {
                        result = boundary[boundaryPosition];
                        boundaryPosition++;
                    }
                    else
                    {
                        boundaryPosition = 0;
                        state++;
                        result = ReadStateByte();
                    }

                    break;
                case 1:
                    // The byte after the boundary depends on whether a part follows: 13 starts a
                    // line break before the part, 45 starts the closing dashes.
                    if (currentPart != null)
                    {
                        result = 13;
                    }
                    else
                    {
                        result = 45;
                    }

                    state++;
                    break;
                case 2:
                    if (currentPart != null)
                    {
                        result = 10;
                        state++;
                    }
                    else
                    {
                        // The second dash completes the closing marker, and the jump to state 6
                        // skips the part states.
                        result = 45;
                        state = 6;
                    }

                    break;
                case 3:
                    // Streams the part's bytes; at its end it switches to state 4 and recurses so
                    // the call still returns a byte.
                    result = currentPart.ReadByte();
                    if (result < 0)
                    {
                        state = 4;
                        result = ReadStateByte();
                    }

                    break;
                case 4:
                    result = 13;
                    state++;
                    break;
                case 5:
                    result = 10;
                    state = 0;
                    // After the CR LF that ends a part, the index advances and the next list item
                    // becomes current, or null when the list is exhausted, which leads to the
                    // closing marker after the next boundary.
                    partIndex++;
                    if (partIndex >= 0 && partIndex < message.GetMimePartList().GetCount())
                    {
                        currentPart = (MimePart)message.GetMimePartList().GetItem(partIndex);
                    }
                    else
                    {
                        currentPart = null;
                    }

                    break;
                case 6:
                    result = 13;
                    state++;
                    break;
                // The final LF moves to state 8, which the default case turns into -1 from then
                // on.
                case 7:
                    result = 10;
                    state = 8;
                    break;
                default:
                    result = -1;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Fills the buffer from the state machine and stops at the first -1, returning how many
        /// bytes were written.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            var bytesRead = 0;
            for (var i = offset; i < offset + count; i++)
            {
                var nextByte = ReadStateByte();
                if (nextByte < 0)
                {
                    break;
                }

                buffer[i] = (byte)nextByte;
                bytesRead++;
            }

            return bytesRead;
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override void Flush()
        {
        }

        /// <summary>
        /// Length and Position always report 0; the stream doesn't track how much it has produced.
        /// </summary>
        public override long Length => 0L;

        public override long Position
        {
            get => 0L;
            set => throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
