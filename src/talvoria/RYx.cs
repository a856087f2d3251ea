/*
 * Wires a set of coders into a graph and runs them, for decoding through T and for encoding
 * through the three-argument g. Bind pairs say which coder output feeds which coder input; a()
 * creates one RYG per pair as the link and attaches the outer input and outputs, and g() orders
 * the coders from those with no source onward. Each coder runs to completion in that order, so a
 * link is fully written before its consumer reads it. Afterwards extra outputs are appended to the
 * first output and every temporary RYG is closed.
 */
namespace talvoria
{
    using System;
    
    
    internal sealed class RYx
    {
        
        /// <summary>
        /// Outer input for encoding, set through R; a() binds it to input 0 of the first
        /// source-free coder.
        /// </summary>
        private RYC inputStream;
        
        private Rjf coders = new Rjf();
        
        private RjN tempStreams = new RjN();
        
        private Rjw bindPairs = new Rjw();
        
        /// <summary>
        /// Filled by RunCoders with the byte count of each coder input, in run order.
        /// </summary>
        private RQY unpackSizes = new RQY();
        
        /// <summary>
        /// Coder indexes in the order they run, filled by g.
        /// </summary>
        private RQj coderOrder = new RQj();
        
        /// <summary>
        /// The first entry receives the first unbound coder output; later unbound outputs get fresh
        /// RYG streams appended here.
        /// </summary>
        private Rjx outputStreams = new Rjx();
        
        /// <summary>
        /// "" keeps link streams in memory; a non-empty path puts them in temp files there.
        /// </summary>
        private string tempPath = "";
        
        public void a(RYs coder)
        {
            this.coders.X(coder);
        }
        
        public void U(int outCoder, int outStream, int inCoder, int inStream)
        {
            bindPairs.X(new RYk(outCoder, outStream, inCoder, inStream));
        }
        
        /// <summary>
        /// Must run once coders and bind pairs are final: it creates the link streams and binds the
        /// outer streams, and every lookup of first or last coders depends on the pairs it may add.
        /// </summary>
        public void a()
        {
            // Without explicit pairs the coders form a chain in list order, each output 0 feeding
            // the next coder's input 0.
            if ((bindPairs.a() == 0))
            {
                BindSequentially();
            }
            for (int index = 0; (index < bindPairs.a()); index++)
            {
                RYk pair = bindPairs.f(index);
                // One fresh stream per pair is bound as the producer's output and the consumer's
                // input, so both sides share the same bytes.
                RYG stream = new RYG(this.tempPath);
                this.coders.c(pair.l).uN(pair.C, stream);
                this.coders.c(pair.F).uA(pair.t, stream);
                tempStreams.X(stream);
            }
            if ((inputStream != null))
            {
                RQj firstCoders = this.GetFirstCoders();
                if ((firstCoders.a() > 0))
                {
                    // Only the first source-free coder gets the outer input, on its input 0.
                    this.coders.c(firstCoders.s(0)).uA(0, inputStream);
                }
            }
            if ((outputStreams.a() > 0))
            {
                bool firstUsed = false;
                for (int coderIndex = 0; (coderIndex < this.coders.a()); coderIndex++)
                {
                    RYs coder = this.coders.c(coderIndex);
                    for (int streamIndex = 0; (streamIndex < coder.o()); streamIndex++)
                    {
                        // Outputs already consumed by a pair are skipped; with a three-coder chain
                        // only coder 2's output 0 is unbound, and it receives outputStreams[0].
                        if ((FindBindPair(coderIndex, streamIndex) == null))
                        {
                            RYz stream = null;
                            if ((firstUsed == false))
                            {
                                stream = outputStreams.s(0);
                                coder.uN(streamIndex, stream);
                                firstUsed = true;
                            }
                            else
                            {
                                stream = new RYG(tempPath);
                                tempStreams.X(((RYG)(stream)));
                                coder.uN(streamIndex, stream);
                                outputStreams.X(stream);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Closes every tracked RYG, dropping temp files and memory buffers; it runs both at the
        /// end of MergeOutputs and in the finally blocks of T and the encoding g, so it can run
        /// twice on the same streams.
        /// </summary>
        public void I()
        {
            for (int index = 0; (index < tempStreams.a()); index++)
            {
                RYG stream = tempStreams.Y(index);
                if ((stream != null))
                {
                    stream.Close();
                }
            }
        }
        
        /// <summary>
        /// Example: three chained coders give first level [0], then [1], then [2], then an empty
        /// level that ends the loop, so the coders run 0, 1, 2.
        /// </summary>
        public void g()
        {
            a();
            RQj firstCoders = this.GetFirstCoders();
            coderOrder.I(firstCoders);
            {
                RQj current = firstCoders;
                RQj next;
                for (
                ; ((current != null) 
                            && (current.a() > 0)); 
                )
                {
                    next = this.GetNextCoders(current);
                    coderOrder.I(next);
                    current = next;
                }
            }
        }
        
        /// <summary>
        /// Empties coders, temp streams, pairs, order and sizes; inputStream, outputStreams and
        /// tempPath are left as they are.
        /// </summary>
        public void s()
        {
            this.coders.I();
            tempStreams.I();
            bindPairs.I();
            coderOrder.I();
            unpackSizes.I();
        }
        
        /// <summary>
        /// Decoding entry: loads the folder's coders, binds and orders them, attaches archive data
        /// and the final output, sets expected sizes, runs the coders, then merges.
        /// </summary>
        public void T(RjP folder, Rjs packStreams, RQA archiveStream, RYz output)
        {
            RQA input = archiveStream;
            this.coders.I(folder.t);
            g();
            // These steps need g first: the first and last coders come from the bind pairs a() may
            // create, and SetUnpackSizes walks coderOrder.
            BindPackStreams(folder, packStreams, input);
            BindOutput(output);
            SetUnpackSizes(folder.J);
            try
            {
                RunCoders();
                MergeOutputs();
                return;
            }
            catch (RDj ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                // When folder.f() is true, any other failure is reported as error 105 with the
                // password message.
                if (folder.f())
                {
                    throw new RBi(105, "The password is missing or incorrect.");
                }
                throw new RBi(ex);
            }
            finally
            {
                this.I();
            }
        }
        
        private void BindSequentially()
        {
            for (int index = 0; (index < (this.coders.a() - 1)); index++)
            {
                U(index, 0, (index + 1), 0);
            }
        }
        
        /// <summary>
        /// Finds the pair fed by the given coder output, or null when that output is unbound.
        /// </summary>
        private RYk FindBindPair(int coderIndex, int streamIndex)
        {
            for (int index = 0; (index < bindPairs.a()); index++)
            {
                RYk pair = bindPairs.f(index);
                if (((pair.l == coderIndex) 
                            && (pair.C == streamIndex)))
                {
                    return pair;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Collects the coders fed by any coder in the given set, each listed once per level.
        /// </summary>
        private RQj GetNextCoders(RQj currentCoders)
        {
            RQj result = new RQj();
            for (int index = 0; (index < currentCoders.a()); index++)
            {
                int coderIndex = currentCoders.s(index);
                RQj targets = this.GetTargetCoders(coderIndex);
                for (int targetIndex = 0; (targetIndex < targets.a()); targetIndex++)
                {
                    if ((result.e(targets.s(targetIndex)) == false))
                    {
                        result.X(targets.s(targetIndex));
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Source-free coders: no bind pair feeds any of their inputs, so they take outer or
        /// archive data.
        /// </summary>
        private RQj GetFirstCoders()
        {
            RQj result = new RQj();
            for (int index = 0; (index < this.coders.a()); index++)
            {
                if ((GetSourceCoders(index).a() == 0))
                {
                    result.X(index);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Sink coders: none of their outputs feeds another coder; decoding requires exactly one.
        /// </summary>
        private RQj GetLastCoders()
        {
            RQj result = new RQj();
            for (int index = 0; (index < this.coders.a()); index++)
            {
                if ((this.GetTargetCoders(index).a() == 0))
                {
                    result.X(index);
                }
            }
            return result;
        }
        
        private RQj GetSourceCoders(int coderIndex)
        {
            RQj result = new RQj();
            for (int index = 0; (index < bindPairs.a()); index++)
            {
                if ((bindPairs.f(index).F == coderIndex))
                {
                    result.X(bindPairs.f(index).l);
                }
            }
            return result;
        }
        
        private RQj GetTargetCoders(int coderIndex)
        {
            RQj result = new RQj();
            for (int index = 0; (index < bindPairs.a()); index++)
            {
                if ((bindPairs.f(index).l == coderIndex))
                {
                    result.X(bindPairs.f(index).F);
                }
            }
            return result;
        }
        
        /// <summary>
        /// After each coder runs, B checks its outputs against their expected sizes, then the byte
        /// count of each of its inputs is appended to unpackSizes.
        /// </summary>
        private void RunCoders()
        {
            for (int index = 0; (index < coderOrder.a()); index++)
            {
                RYs coder = this.coders.c(coderOrder.s(index));
                coder.kH();
                coder.B();
                long size = 0;
                for (int streamIndex = 0; (streamIndex < coder.D().X); streamIndex++)
                {
                    size = coder.v(streamIndex).Pl();
                    unpackSizes.X(size);
                }
            }
        }
        
        /// <summary>
        /// With several outputs, each extra RYG is replayed from its start into the first output
        /// and then closed; the cast holds because a() creates every extra output as an RYG.
        /// </summary>
        private void MergeOutputs()
        {
            if ((outputStreams.a() > 1))
            {
                RYz first = outputStreams.s(0);
                for (int index = 1; (index < outputStreams.a()); index++)
                {
                    RYG stream = ((RYG)(outputStreams.s(index)));
                    CopyStream(stream, first);
                    stream.Close();
                }
            }
            this.I();
        }
        
        /// <summary>
        /// Copies until Read returns 0 or less; RYG.Read rewinds a temp file on its first call, so
        /// copying starts at offset 0.
        /// </summary>
        private static void CopyStream(RYG source, RYz target)
        {
            byte[] buffer = new byte[4096];
            while (true)
            {
                int read = source.Read(buffer, 0, buffer.Length);
                if ((read <= 0))
                {
                    break;
                }
                target.Write(buffer, 0, read);
            }
        }
        
        /// <summary>
        /// Binds the final output to output 0 of the single sink coder; zero or several sinks raise
        /// "Destination coder is not unique.".
        /// </summary>
        private void BindOutput(RYz output)
        {
            RQj lastCoders = GetLastCoders();
            if ((lastCoders.a() != 1))
            {
                throw new RBi("Destination coder is not unique.");
            }
            this.coders.c(lastCoders.s(0)).uN(0, output);
        }
        
        /// <summary>
        /// Pack streams are handed out in order: each input of each source-free coder takes the
        /// next index from folder.B, which selects an Rjm in packStreams, and a RYj over
        /// archiveStream is built from that entry's T and J.
        /// </summary>
        private void BindPackStreams(RjP folder, Rjs packStreams, RQA archiveStream)
        {
            RQj firstCoders = this.GetFirstCoders();
            int packIndex = 0;
            for (int index = 0; (index < firstCoders.a()); index++)
            {
                RYs coder = this.coders.c(firstCoders.s(index));
                Rjz info = coder.D();
                for (int streamIndex = 0; (streamIndex < info.X); streamIndex++)
                {
                    Rjm packInfo = packStreams.Y(folder.B.s(packIndex));
                    packIndex++;
                    RYj stream = new RYj(archiveStream, packInfo.T, packInfo.J);
                    coder.uA(streamIndex, stream);
                    stream.s((info.X == 1));
                }
            }
        }
        
        private void AddOutputStream(RYz output)
        {
            outputStreams.X(output);
        }
        
        /// <summary>
        /// Records each output stream's CRC (PC) and byte count (Pl) in its own Rjm.
        /// </summary>
        private Rjs GetPackStreamInfos()
        {
            Rjs result = new Rjs();
            for (int index = 0; (index < outputStreams.a()); index++)
            {
                RYz stream = outputStreams.s(index);
                Rjm packInfo = new Rjm();
                packInfo.G = stream.PC();
                packInfo.J = stream.Pl();
                result.X(packInfo);
            }
            return result;
        }
        
        /// <summary>
        /// Copies bind pairs only when the folder provides them; otherwise a() falls back to a
        /// chain.
        /// </summary>
        private void AddCoders(RjP folder)
        {
            Rjf folderCoders = folder.t;
            for (int index = 0; (index < folderCoders.a()); index++)
            {
                a(folderCoders.c(index));
            }
            if ((folder.kvn != null))
            {
                bindPairs.I(folder.kvn);
            }
        }
        
        /// <summary>
        /// Assigns expected sizes to coder outputs in run order: with order [0, 1] and one output
        /// each, sizes 0 and 1 go to coder 0 and coder 1; fewer sizes than outputs throws "unpacked
        /// size invalid".
        /// </summary>
        private void SetUnpackSizes(RQY sizes)
        {
            int sizeIndex = 0;
            for (int index = 0; (index < coderOrder.a()); index++)
            {
                RYs coder = this.coders.c(coderOrder.s(index));
                for (int streamIndex = 0; (streamIndex < coder.D().l); streamIndex++)
                {
                    if ((sizeIndex >= sizes.a()))
                    {
                        throw new RBi("unpacked size invalid");
                    }
                    coder.f(streamIndex).ib(sizes.L(sizeIndex));
                    sizeIndex++;
                }
            }
        }
        
        /// <summary>
        /// Turns each pair's (coder, stream) positions into flat indexes over all outputs and all
        /// inputs. Example: output counts 1, 2, 1 and a pair from coder 2 stream 0 give an output
        /// index of 1 + 2 + 0 = 3; inputs are counted the same way with X.
        /// </summary>
        public RjR z()
        {
            RjR result = new RjR();
            for (int index = 0; (index < bindPairs.a()); index++)
            {
                Rjk bindInfo = new Rjk();
                RYk pair = bindPairs.f(index);
                for (int coderIndex = 0; (coderIndex < pair.l); coderIndex++)
                {
                    bindInfo.f += this.coders.c(coderIndex).D().l;
                }
                bindInfo.f += pair.C;
                for (int coderIndex = 0; (coderIndex < pair.F); coderIndex++)
                {
                    bindInfo.H += this.coders.c(coderIndex).D().X;
                }
                bindInfo.H += pair.t;
                result.X(bindInfo);
            }
            return result;
        }
        
        public RQY Qa()
        {
            RQY result = new RQY();
            result.I(unpackSizes);
            return result;
        }
        
        /// <summary>
        /// Applies to RYG streams created afterwards; "" keeps them in memory.
        /// </summary>
        public void n(string path)
        {
            tempPath = path;
        }
        
        public void QI()
        {
        }
        
        /// <summary>
        /// Encoding entry: the folder's coders read from input and write to output, and the stream
        /// sizes, checksums, bind layout and per-input sizes are stored back into the folder.
        /// </summary>
        public void g(RjP folder, RYC input, RYz output)
        {
            this.AddCoders(folder);
            this.R(input);
            this.AddOutputStream(output);
            g();
            
            try
            {
                RunCoders();
                output.Flush();
                // Recorded before MergeOutputs, because the merge writes the extra streams into
                // the first output and then closes them.
                folder.i = this.GetPackStreamInfos();
                folder.L = this.z();
                folder.J = Qa();
                MergeOutputs();
            }
            finally
            {
                this.I();
            }
        }
        
        public void R(RYC stream)
        {
            inputStream = stream;
        }
        
        public void Qg()
        {
        }
    }
}
