/*
 * Runs a client WebSocket session on top of a base connection class. It writes the upgrade request
 * headers and checks the server's handshake reply. After that it frames outgoing text, byte and
 * stream data and parses incoming frames. Field O tracks the phase (0 handshaking, 1 open, 2
 * closing, 3 closed) and gates every send. SendFrame lets one sender at a time write, using the
 * `sending` flag and the shared lock object. SendBuffered keeps bytes the base layer could not
 * write yet, and ti flushes them later. Incoming bytes pass through GW into receiveBuffer and
 * incomingFrame, and events go to the owning iPY listener when there is one.
 */
using rtcv.netx.connection;
using rtcv.common.lang;
using rtcv.rpd;



namespace talvoria
{
	internal class iND : ikk
    {

        private const int DefaultDisconnectTimeout = 60;



		/// <summary>
		/// Set only when the owner given to the constructor is an iPY. Every forwarding method
		/// checks it for null, so without such an owner the listener callbacks are skipped.
		/// </summary>
		private iPY listener;



		/// <summary>
		/// Chooses the frame type in K. iNl.j picks text or binary from the payload, iNl.x forces
		/// text and iNl.a forces binary. Any other value is used directly as the opcode in K, while
		/// GE sends it as binary.
		/// </summary>
		private int dataType;

		/// <summary>
		/// Set while SendFrame writes a frame and its fragments, so frames from different callers
		/// never interleave on the wire.
		/// </summary>
		private bool sending;

		private RCD receiveStream;

		/// <summary>
		/// When true, GW hands on only complete messages. When false, data from partly received
		/// fragmented messages is delivered as it arrives.
		/// </summary>
		private bool bufferMessage;

		/// <summary>
		/// Counts the bytes handed over by the latest send call and is reported by Ar. Every send
		/// resets it to 0 first.
		/// </summary>
		private int bytesSent;

		/// <summary>
		/// When positive, K treats this many bytes, spread over several calls, as one logical
		/// message.
		/// </summary>
		private int messageLength;

		/// <summary>
		/// Counts the bytes of the current logical message already sent. It wraps back toward 0
		/// when the message is done.
		/// </summary>
		private int messageBytesSent;

		/// <summary>
		/// Set on connect and when a write blocks with error 135. ti raises listener.D() once and
		/// then clears it.
		/// </summary>
		private bool readyToSendPending;



		/// <summary>
		/// When true, the upgrade request asks for "Connection: Upgrade,Keep-Alive" instead of just
		/// "Upgrade".
		/// </summary>
		public bool V;

		protected internal int O = 3;

		private string origin = "";

		private string subProtocol = "";

		private int maxFrameSize = 131072;

		private iNl incomingFrame = new iNl();

		private RBV receiveBuffer = new RBV();

		/// <summary>
		/// Holds the payload of the last pong received. D compares it with the ping it sent.
		/// </summary>
		private byte[] pongData = RHH.kzw;

		private int closeStatusCode = 1000;

		private string closeStatusDescription = iNl.c(1000);

		/// <summary>
		/// A value of -1 means unset, and kH(false) then closes with 1000. A set value is used once
		/// and reset.
		/// </summary>
		private int disconnectStatusCode = -1;

		private string disconnectStatusDescription = "";

		/// <summary>
		/// Generated in Qj for each handshake and needed later by ValidateHandshake to compute the
		/// expected accept value.
		/// </summary>
		private string handshakeKey = "";

		/// <summary>
		/// Applied only while kH(false) waits for the server's close reply, and only when the base
		/// timeout is 0.
		/// </summary>
		private int disconnectTimeout = 60;

		/// <summary>
		/// Holds encoded bytes that the base layer has not yet accepted. It must be drained before
		/// any new frame is written.
		/// </summary>
		private RBx sendBuffer = new RBx();



		public iND(object owner, object context) : base(owner, context)
		{
            if (owner is iPY)
			{
				listener = (iPY)owner;
			}

			ResetState();
        }

		/// <summary>
		/// Returns the session to its closed state (O = 3) with default settings. tC also calls it,
		/// so a reused instance starts fresh.
		/// </summary>
		private void ResetState()
		{
            O = 3;
			dataType = iNl.j;

			this.origin = "";
			subProtocol = "";
			maxFrameSize = 131072;

			incomingFrame.p();

			receiveBuffer.B();

			sendBuffer.w();


			this.sending = false;


			closeStatusCode = 1000;
			this.closeStatusDescription = iNl.c(1000);
			disconnectStatusCode = -1;
			disconnectStatusDescription = "";
			handshakeKey = "";


            receiveStream = null;
            bufferMessage = false;
			bytesSent = 0;
			disconnectTimeout = 60;

			messageLength = 0;
			messageBytesSent = 0;

			Ep(1);
			tW = base.ti = "WS";
			tn = "WSS";
			Py(true);
        }


		/// <summary>
		/// While handshaking this defers to the base. Otherwise it reports connected only when the
		/// base is connected and the session is open.
		/// </summary>
		public override bool Ay()
		{
			if (O == 0)
			{
				return base.Ay();
			}
			return (base.Ay() && O == 1);
		}

		public override void kH(bool connect)
		{
			if (connect)
			{
                if (O == 1)
				{
					// A new connection is refused while one is open. A closing or closed instance
					// can reconnect.
					throw new RBi(104, "Already connected. If you want to rtorlelix, close the current connection first.");
				}

				bytesSent = 0;

				O = 0;
				readyToSendPending = true;
				Ep(1);


				this.Pk(1);


			    // Status code and text are taken from the response status line that dv() returns.
			    int statusCode = RAz.K(jE(dv()));
				
				string statusText = jK(dv());

                // Only status 101 continues, and it must still pass ValidateHandshake. On failure
                // a close frame with 1002 "Protocol Error" is sent and the state becomes closing
                // (2).
                if (statusCode == 101)
				{
					if (!ValidateHandshake())
					{
						statusCode = 1002;
						statusText = iNl.c(1002);
						FG(4003, "Invalid handshake packet.");
						yH("Websocket connection broken.", statusCode, statusText, "");

						SendFrame(iNl.B(13, statusCode, statusText, true));

						O = 2;
						return;
					}

					this.q(false, (long)this.Bi());
					yH("Websocket connection complete.", 0, "OK", "");
					O = 1;
					this.s(0, "OK");
					// Called right after switching to open, so bytes that GW collected in
					// receiveBuffer during the handshake are parsed as frames now.
					GW(RHH.kzw, false);
					dA(true);
					ti();
				}
				else
				{
					O = 3;
					yH("Websocket connection broken.", statusCode, statusText, "");
				}

				return;
            }

			// A session already closed or closing has nothing left to do.
			if (O == 3 || O == 2)
			{
				return;
			}



			try
			{
				// A disconnect during the handshake first waits, through base.X(), until the
				// handshake ends.
				while (O == 0)
				{
					base.X();
				}

				if (O == 1)
				{
					O = 2;
					// Example: with DisconnectStatusCode left at -1 and an empty description, the
					// close frame carries 1000 "Normal Closure". Overrides are used only once.
					closeStatusCode = disconnectStatusCode > -1 ? disconnectStatusCode : 1000;
					this.closeStatusDescription = IsEmpty(disconnectStatusDescription) ? iNl.c(closeStatusCode) : disconnectStatusDescription;
					disconnectStatusCode = -1;
					disconnectStatusDescription = "";
					try
					{
						SendFrame(iNl.B(13, closeStatusCode, this.closeStatusDescription, true));
					}
					catch (RBi error)
					{
						throw new RBi(4002, error.T());
					}
				}
				int previousTimeout;
				bool timeoutChanged;
				previousTimeout = tO();
				// The timeout is raised only when the base timeout is 0, for instance from 0 to
				// 60. This bounds the wait for the server's close reply, and the inner finally
				// block restores the old value.
				timeoutChanged = previousTimeout == 0 && disconnectTimeout > 0;
				if (timeoutChanged)
				{
					this.kO(disconnectTimeout);
					((iGH)this).e();
				}
				try
				{
					// GW sets O to 3 when the server's close frame arrives, which ends this loop.
					while (base.Ay() && O == 2)
					{
						base.X();
						((RHH)this).c();
					}
					return;
				}
				finally
				{
					if (timeoutChanged)
					{
						this.kO(previousTimeout);
					}
				}

            }
			finally
			{
				// Whatever happens, the session ends up closed.
				O = 3;
			}
        }

		public int K()
		{
			return dataType;
		}

		public void B(int type)
		{
			dataType = type;
		}

		public override void Ek(byte[] data, int offset, int length)
		{
			K(data, offset, length, 5);
		}

		/// <summary>
		/// Null or empty data returns without error and leaves bytesSent unchanged. The shared lock
		/// is held for the whole send.
		/// </summary>
		public void K(byte[] data, int offset, int length, int flags)
		{
            if (data == null || data.Length == 0)
			{
				return;
			}
			if (O != 1)
			{
				throw new RBi(1117, "Action impossible while not connected.");
			}

			lock (((RHH)this).r)
			{
                int frameType = 2;
				switch (dataType)
				{
				case iNl.j:
					// Auto mode sends text (opcode 1) only when the bytes survive a round trip
					// through the string encoding (iNl.s). Otherwise it sends binary (opcode 2).
					if (iNl.s(data, offset, length))
					{
						frameType = iNl.x;
					}
					else
					{
						frameType = 2;
					}
					break;
				case iNl.x:
					frameType = iNl.x;
					break;
				case iNl.a:
					frameType = 2;
					break;
				default:
					frameType = dataType;
					break;
				}
				bytesSent = 0;
				// With a positive timeout, one iNl is built that splits itself into continuation
				// fragments of maxFrameSize. SendFrame writes them directly.
				if (tO() > 0)
				{
					iNl frame = new iNl(13, frameType, true, data, offset, length, maxFrameSize, flags);
					SendFrame(frame);
					bytesSent = length;
					return;
				}
				// With no timeout, each chunk is encoded separately and queued through
				// SendBuffered, so a partial write can be resumed by ti.
				do
				{
					int chunkLength = System.Math.Min(length, maxFrameSize);
					// Example with messageLength 10: a first call with 6 bytes sends an open frame
					// and counts 6. A second call with 6 bytes sends 4 as a final continuation,
					// wraps the count to 0, then starts a new message with the last 2.
					if (messageLength > messageBytesSent)
					{
						int remaining = messageLength - messageBytesSent;
						if (remaining < chunkLength)
						{
							chunkLength = remaining;
						}
					}
					// A continuation opcode (0) is used whenever a logical message is already in
					// progress. Passing -1 keeps each chunk from splitting further.
					iNl chunkFrame = new iNl(13, messageBytesSent > 0 ? 0 : frameType, true, data, bytesSent + offset, chunkLength, -1, flags);
					bytesSent += chunkLength;
					length -= chunkLength;
					if (messageLength > 0)
					{
						chunkFrame.X(false);
						messageBytesSent += chunkLength;
						if (messageBytesSent >= messageLength)
						{
							messageBytesSent %= messageLength;
							chunkFrame.X(true);
						}
					}
					byte[] encoded = chunkFrame.B();
					SendBuffered(encoded, 0, encoded.Length);
				}
				while (length > 0);

				ti();
			}
        }

		public string I()
		{
			return this.origin;
		}

		public void J(string value)
		{
			this.origin = value;
		}

		public string g()
		{
			return subProtocol;
		}

		public void h(string value)
		{
			subProtocol = value;
		}

		public override int Ar()
		{
            return bytesSent;
		}



		public void T(string url)
		{
            this.R("Connecting to: " + url, "Info");
			this.jV(url);
			this.kH(true);
		}

		public override void WP()
		{
            this.kH(false);
		}



		public void X(string text)
		{
            if (IsEmpty(text))
			{
				return;
			}
			if (O != 1)
			{
				throw new RBi(1117, "Action impossible while not connected.");
			}
			bytesSent = 0;

			// Empty or null text is ignored. The text is encoded by RHz.Hr and sent as a single
			// text message, split at maxFrameSize.
			byte[] data = RHz.Hr(text);
			SendFrame(new iNl(13, iNl.x, true, data, 0, data.Length, maxFrameSize));
			bytesSent = data.Length;
		}

		public override void dy(RCD stream)
		{
			receiveStream = stream;
		}

		public void D()
		{
            if (O != 1)
			{
				throw new RBi(1117, "Action impossible while not connected.");
			}
			// Sends a ping with a 4-byte payload from Yx.je(4). It then calls base.X() until GW
			// stores a pong whose payload matches.
			byte[] pingData = Yx.je(4);
			pongData = RHH.kzw;
			SendFrame(new iNl(13, 9, false, pingData, 0, pingData.Length, -1));

			while (!RBV.w(pingData, pongData))
			{
				base.X();
			}
		}



		public override void tC()
		{
            base.tC();
			ResetState();
		}


		/// <summary>
		/// If property.T() is true the value is returned as text. Otherwise the value is stored and
		/// "" is returned. StatusLine, TransferredData and URL ignore writes.
		/// </summary>
		protected internal override string QZ(RHB property)
		{
            if (property.w("StatusLine"))
			{
				if (property.T())
				{
					return dv();
				}
			}
			else if (property.w("TransferredData"))
			{
				if (property.T())
				{
					return RHz.HB(dC());
				}
			}
			else if (property.w("MaxFrameSize"))
			{
				if (property.T())
				{
					return maxFrameSize.ToString() + "";
				}
				maxFrameSize = property.D();
			}
			else if (property.w("DisconnectStatusCode"))
			{
				if (property.T())
				{
					return disconnectStatusCode.ToString() + "";
				}
				disconnectStatusCode = property.D();
			}
			else if (property.w("DisconnectStatusDescription"))
			{
				if (property.T())
				{
					return disconnectStatusDescription;
				}
				disconnectStatusDescription = property.w();
			}
			else if (property.w("BufferMessage"))
			{
				if (property.T())
				{
					return bufferMessage.ToString() + "";
				}
				bufferMessage = property.U();
			}
			else if (property.w("URL"))
			{
				if (property.T())
				{
					return KP() + "";
				}
			}
			else if (property.w("DisconnectTimeout"))
			{
				if (property.T())
				{
					return disconnectTimeout.ToString() + "";
				}
				disconnectTimeout = property.D();
			}
			else if (property.w("MessageLength"))
			{
				if (property.T())
				{
					return messageLength.ToString() + "";
				}
				messageLength = property.D();
				// A new message length also restarts the message byte count, so the next K begins
				// a fresh logical message.
				messageBytesSent = 0;
			}
			else
			{
				return base.QZ(property);
			}
			return "";
		}

		protected internal override void tF()
		{
            base.tF();
		}

		protected internal override void Qj(RCU request)
		{
            request.bO("Upgrade: websocket").bO(RHH.d);
			if (V)
			{
				request.bO("Connection: Upgrade,Keep-Alive").bO(RHH.d);
			}
			else
			{
				request.bO("Connection: Upgrade").bO(RHH.d);
			}
			// The 16 bytes from Yx.je are encoded by RHz.xL and kept in handshakeKey, because the
			// reply is checked against this value. Origin is sent as "null" when unset.
			handshakeKey = RHz.xL(Yx.je(16));
			request.bO("Sec-WebSocket-Key: " + handshakeKey).bO(RHH.d);
			request.bO("Sec-WebSocket-Version: " + 13).bO(RHH.d);
			if (!IsEmpty(subProtocol))
			{
				request.bO("Sec-WebSocket-Protocol: " + subProtocol).bO(RHH.d);
			}
			request.bO("Origin: " + (IsEmpty(this.origin) ? "null" : this.origin)).bO(RHH.d);
		}

		public override void GW(byte[] data, bool endOfData)
		{
            try
			{
				int state = O;
                if (state == 1 || state == 2)
				{
                    receiveBuffer.U(data);
                    int consumed = 0;
					do
					{
						// The parser starts at offset 0, so the offset it returns is the number of
						// bytes used. Those bytes are then taken off the front of receiveBuffer.
						consumed = incomingFrame.R(receiveBuffer.h(), 0);
						receiveBuffer.L(0, consumed);
						// The loop stops when there is neither a complete frame nor undelivered
						// partial data.
						if (!incomingFrame.M() && !incomingFrame.R())
						{
							break;
						}
						if (incomingFrame.M() || !bufferMessage)
						{
							int opcode = incomingFrame.v();
							// Each ping is answered with a pong (opcode 10) that echoes its
							// payload.
							if (opcode == 9)
							{
								byte[] pingData = incomingFrame.L();
								SendFrame(new iNl(13, 10, true, pingData, 0, pingData.Length, -1));
							}
							else if (opcode == 8)
							{
								// A close frame received while closing is the server's answer to
								// our close. It is reported with the code we sent.
								if (O == 2)
								{
									h(closeStatusCode, this.closeStatusDescription);
									O = 3;
									L(false, false);
								}
								else
								{
									O = 2;
									closeStatusCode = 1000;
									this.closeStatusDescription = iNl.c(closeStatusCode);
									byte[] closeData = incomingFrame.L();
									// When the server starts the close, its code comes from the
									// first two payload bytes and its reason from the rest. An
									// empty reason falls back to iNl.c, so 1001 gives "Going
									// Away".
									if (closeData != null && closeData.Length != 0)
									{
										closeStatusCode = (int)iNl.K(closeData, 0, 2);
										this.closeStatusDescription = RHz.NX(closeData, 2, closeData.Length - 2);
										if (IsEmpty(this.closeStatusDescription))
										{
											this.closeStatusDescription = iNl.c(closeStatusCode);
										}
									}
									try
									{
										try
										{
											// Send errors are ignored here, so the finally block
											// always reports the close and shuts the connection.
											SendFrame(iNl.B(13, 1000, iNl.c(1000), true));
										}
										catch (System.Exception)
										{
										}
									}
									finally
									{
										h(closeStatusCode, this.closeStatusDescription);
										O = 3;
										L(false, false);
									}
								}
							}
							else
							{
								byte[] content = null;
								// A complete frame yields its whole payload including fragments. A
								// partial one yields only its own payload plus that of the last
								// fragment.
								if (incomingFrame.M())
								{
									content = incomingFrame.L();
								}
								else
								{
									content = incomingFrame.K();
								}
								if (incomingFrame.v() != 10)
								{
									try
									{
										// Errors thrown by receiveStream are passed to kZ and do
										// not stop parsing. Pong payloads are stored for D and not
										// written to the stream.
										if (receiveStream != null)
										{
											receiveStream.PC(content);
										}
									}
									catch (System.Exception error)
									{
										kZ(error);
									}
								}
								else
								{
									pongData = RHz.B(content);
								}
								int frameType = incomingFrame.v();
								bool complete = incomingFrame.M();
								Eu(frameType, content, complete);
							}
							// After a complete frame the parser resets for the next one. For a
							// partial frame, J() drops the data just delivered so it is not
							// delivered again.
							if (incomingFrame.M())
							{
								incomingFrame.p();
							}
							else
							{
								incomingFrame.J();
							}
						}
						// A call that used no bytes is waiting for more input, so looping again
						// would not progress.
						if (consumed <= 0)
						{
							break;
						}
					}
					while (receiveBuffer.T() > 0);
				}
				else if (state == 0 && Bd == 3)
				{
					receiveBuffer.U(data);
					if (endOfData)
					{
						receiveBuffer.U(RHH.laf);
					}
				}
				else
				{
					base.GW(data, endOfData);
				}
			}
			catch (System.Exception error)
			{
				// Every failure is passed to kZ as an RBi instead of being thrown to the
				// transport.
				kZ(error is RBi ? (RBi)error : new RBi(error));
			}
        }

		public override void GE(RCD source, bool closeSource)
		{
            if (O != 1)
			{
				throw new RBi(1117, "Action impossible while not connected.");
			}
			try
			{
				// Stream sending blocks, so it is refused unless ded.NH() is true or a timeout is
				// set.
				if (!ded.NH() && tO() == 0)
				{
					throw new RBi(702, "This operation cannot be performed in a non-blocking manner.");
				}
				byte[] chunk = new byte[maxFrameSize];
				int read = -1;
				iNl pending = null;
				int pendingLength = 0;
				int frameType = 2;
				int type = dataType;
				switch (type)
				{
				case iNl.j:
				case iNl.a:
					frameType = 2;
					break;
				case iNl.x:
					frameType = dataType;
					break;
				}
				bytesSent = 0;
				// Each frame is held back one round so that the last one can be marked final once
				// EF returns 0. If every read fills the buffer of 131072 bytes, a 300000-byte
				// source gives binary, continuation, continuation (final).
				while ((read = source.EF(chunk, 0, chunk.Length)) > 0)
				{
					lock (((RHH)this).r)
					{
						if (pending != null)
						{
							pending.X(false);
							SendFrame(pending);


                            bytesSent += pendingLength;

                        }

						pending = new iNl(13, frameType, true, chunk, 0, read, -1);
						pendingLength = read;
						// Every frame after the first is a continuation.
						frameType = 0;
					}
				}
				if (pending != null)
				{
					pending.X(true);
					SendFrame(pending);


                    bytesSent += pendingLength;
                }

				return;
			}
			catch (System.IO.IOException error)
			{
				throw new RBi(RHH.X, "Cannot read from stream: " + RBi.U(error));
			}
			finally
			{
				try
				{
					if (closeSource && source != null)
					{
						// The source is closed on every exit path when requested. Close errors are
						// ignored.
						source.tG();
					}
				}
				catch (System.IO.IOException)
				{
				}
			}
		}

		public override void H(int code, string text, string detail)
		{
            if (listener != null)
			{
				listener.D(code, text, detail);
			}
		}

		/// <summary>
		/// New bytes are appended and the whole buffer is offered to the base writer, then cleared
		/// on success. On error 135, the bytes base.Ar() reports as written are removed and
		/// readyToSendPending is set. The error is always rethrown.
		/// </summary>
		private void SendBuffered(byte[] data, int offset, int length)
		{
			if (data != null && length > 0)
			{
				sendBuffer.X(RHz.D(data, offset, length));
			}
			if (sendBuffer.n() > 0)
			{
				try
				{
					byte[] buffered = sendBuffer.X();
					base.Ek(buffered, 0, buffered.Length);
					sendBuffer.w();
				}
				catch (RBi error)
				{
					if (error.U() == 135)
					{
						int written = base.Ar();
						if (written > 0)
						{
							sendBuffer.GX(written);
						}
						readyToSendPending = true;
					}
                    throw error;
				}
			}
		}

		/// <summary>
		/// Upgrade must contain "websocket" and Connection "upgrade", compared without case. The
		/// accept header must contain the key plus the fixed GUID, processed by RHz.Hf, RHz.h and
		/// RHz.xL. A returned subprotocol must be a substring of the requested one, and it replaces
		/// it with the server's spelling.
		/// </summary>
		private bool ValidateHandshake()
		{
            iks header = ifT.p(cxg, "Upgrade");
			if (header == null)
			{
				return false;
			}
			string value = header.T().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
			if (value.IndexOf("websocket", global::System.StringComparison.Ordinal) < 0)
			{
				return false;
			}
			header = ifT.p(cxg, "Connection");
			if (header == null)
			{
				return false;
			}
			value = header.T().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
			if (value.IndexOf("upgrade", global::System.StringComparison.Ordinal) < 0)
			{
				return false;
			}
			byte[] expectedAccept = RHz.Hf(handshakeKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
			expectedAccept = RHz.h(7, expectedAccept);
			header = ifT.p(cxg, "Sec-WebSocket-Accept");
			if (header == null)
			{
				return false;
			}
			value = header.T().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
			if (value.IndexOf(RHz.xL(expectedAccept).ToLower(global::System.Globalization.CultureInfo.InvariantCulture), global::System.StringComparison.Ordinal) < 0)
			{
				return false;
			}
			header = ifT.p(cxg, "Sec-WebSocket-Protocol");
			if (header != null)
			{
				value = header.T().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
				if (IsEmpty(subProtocol) || subProtocol.ToLower(global::System.Globalization.CultureInfo.InvariantCulture).IndexOf(value, global::System.StringComparison.Ordinal) < 0)
				{
					return false;
				}
				subProtocol = header.T();
			}
			return true;
        }

		private void SendFrame(iNl frame)
		{
			if (frame == null)
			{
				return;
			}
			// Leftover buffered bytes go out before the new frame. The code first waits until AO()
			// is true, which keeps frame order.
			if (sendBuffer.n() > 0)
			{
				((iGH)this).e();

                while (!this.AO())
				{
					base.X();
				}
				SendBuffered(null, 0, 0);
			}
			while (true)
			{
				// This waits until no other sender is active. Only the flag check is locked, so
				// base.X() runs outside the lock.
				lock (((RHH)this).r)
				{
					if (!this.sending)
					{
						this.sending = true;
						break;
					}
				}
				base.X();
			}
			try
			{
				lock (((RHH)this).r)
				{
					try
					{
						// The head frame and each fragment are written under the lock. A write
						// error closes the connection and is rethrown as 4001.
						Gr(frame.B(), 1);
					}
					catch (System.Exception error)
					{
						L(false, false);
						string message = "Error sending packet: " + RBi.U(error);
						throw new RBi(error, 4001, message);
					}
				}

                for (int index = 0; index < frame.Y(); index++)
				{
					lock (((RHH)this).r)
					{
						try
						{
							Gr(frame.I(index).B(), 1);
						}
						catch (System.Exception error)
						{
							L(false, false);
							string message = "Error sending packet: " + RBi.U(error);
							throw new RBi(error, 4001, message);
						}
					}
				}
			}
			finally
			{
				this.sending = false;
			}
		}

		public virtual void s(int code, string text)
		{
            this.R("WebSocket Connection Complete", "Info");
			if (listener != null)
			{
				listener.P(code, text);
			}
		}

		public override void yH(string message, int code, string text, string detail)
		{
            if (listener != null)
			{
				listener.u(message, code, text);
			}
		}

		public virtual void Eu(int frameType, byte[] content, bool complete)
		{
            if (listener != null)
			{
				listener.q(frameType, content, complete);
			}
		}

		public virtual void h(int code, string description)
		{
			yH("Websocket disconnected.", code, description, "");
			this.R("WebSocket Connection Closed: " + description, "Info");
			if (listener != null)
			{
				listener.I(code, description);
			}
		}

		/// <summary>
		/// When closing, this reports the close code already exchanged. When the session is open or
		/// handshaking, it reports 1001 "Going Away". When it is already closed, nothing is
		/// reported.
		/// </summary>
		public override void mZ(int code, string description)
		{
            if (O == 2)
			{
				h(closeStatusCode, this.closeStatusDescription);
			}
			else if (O != 3)
			{
				h(1001, iNl.c(1001));
			}
			O = 3;
		}

		public override void FG(int code, string description)
		{
            if (listener != null)
			{
				listener.w(code, description);
			}
		}

		public override void FV(string name, string value)
		{
            if (listener != null)
			{
				listener.c(name, value);
			}
		}

		/// <summary>
		/// Flushes pending bytes only while open. If the write blocks again (135), it returns
		/// without notifying. readyToSendPending makes listener.D() fire once per pending state.
		/// </summary>
		public override void ti()
		{
			if (O != 1)
			{
				return;
			}
			lock (((RHH)this).r)
			{
                if (sendBuffer != null && sendBuffer.n() > 0)
				{
					try
					{
						SendBuffered(null, 0, 0);
					}
					catch (RBi error)
					{
						if (error.U() == 135)
						{
							return;
						}
						throw error;
					}
				}
			}

            if (listener != null && readyToSendPending)
			{
				readyToSendPending = false;
				listener.D();
			}
		}

		public override void mH(string certificate, bool[] accept)
		{
            if (listener != null)
			{
				listener.J(certificate, accept);
			}
		}

		public override void FV(string first, string second, string third, string fourth, string fifth, bool flag)
		{
            if (listener != null)
			{
				listener.T(first, second, third, fourth, fifth, flag);
			}
		}


		/// <summary>
		/// Null counts as empty.
		/// </summary>
		private static bool IsEmpty(string value)
		{
			return value == null || !(value.Length > 0);
        }

    }
}
