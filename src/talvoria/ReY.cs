/*
 * Drives an interactive shell over a session channel. Qr opens the channel, optionally requests a
 * terminal and then asks for a shell, and xE sends a command ending with the line ending from I().
 * When a shell prompt or prompt expression is set, both methods call p() repeatedly until kah
 * becomes true. xk sets kah: it tests buffered output against the prompts and answers the extra
 * user and password prompts itself. QZ reads or writes settings by name, and callbacks go to an
 * RUA owner when there is one.
 */
using System;

namespace talvoria{
	internal sealed class ReY : Rew{
		/// <summary>
		/// Receives forwarded callbacks; null when the owner is not an RUA or after Wu, and every
		/// forwarding method checks for that.
		/// </summary>
		private RUA events;
		private byte[] shellPrompt = RHH.kzw;
		private bool useTerminal = true;
		private string terminalType = "vt100";
		private byte[] extraUserPrompt = RHH.kzw;
		private byte[] extraUser = RHH.kzw;
		private byte[] extraPasswordPrompt = RHH.kzw;
		private byte[] extraPassword = RHH.kzw;
		private string promptExpression = "";
		/// <summary>
		/// Holds received output that xk tests against the prompts; xE calls B on it before each
		/// command.
		/// </summary>
		private RBV buffer = new RBV();

		public ReY(object owner, object context)
			: base(owner, context){
			if (owner is RUA){
				events = (RUA) owner;
			}
			// Reset runs after the base constructor and restores the same defaults as the field
			// initializers.
			Reset();
		}

		private void Reset(){
			shellPrompt = RHH.kzw;
			useTerminal = true;
			terminalType = "vt100";
			extraUserPrompt = RHH.kzw;
			extraUser = RHH.kzw;
			extraPasswordPrompt = RHH.kzw;
			extraPassword = RHH.kzw;
			promptExpression = "";
			buffer = new RBV();
		}

		public override void kV(object owner){
			if (owner is RUA){
				events = (RUA) owner;
			}
			base.kV(owner);
		}

		public override void Wu(){
			events = null;
			base.Wu();
		}

		/// <summary>
		/// Base state is reset first, then the shell-specific defaults are restored.
		/// </summary>
		public override void tC(){
			base.tC();
			Reset();
		}

		/// <summary>
		/// A name is read when setting.T() is true, so the current value is returned. Otherwise the
		/// value is stored and "" is returned. Names not handled here fall through to base.QZ.
		/// </summary>
		protected internal override string QZ(RHB setting){
			if (setting.w("ShellPrompt")){
				if (setting.T()){
					return RHz.HB(shellPrompt);
				} else{
					shellPrompt = RHz.Hf(setting.w());
				}
			} else if (setting.w("ShellPromptExpression")){
				if (setting.T()){
					return promptExpression;
				} else{
					promptExpression = setting.w();
				}
			} else if (setting.w("UseTerminal")){
				if (setting.T()){
					return useTerminal.ToString() ?? "";
				} else{
					useTerminal = setting.U();
				}
			} else if (setting.w("TerminalType")){
				if (setting.T()){
					return s();
				} else{
					q(setting.e());
				}
			} else if (setting.w("ExtraUserPrompt")){
				if (setting.T()){
					return RHz.HB(extraUserPrompt);
				} else{
					extraUserPrompt = RHz.Hf(setting.w());
				}
			} else if (setting.w("ExtraUser")){
				if (setting.T()){
					return RHz.HB(extraUser);
				} else{
					extraUser = RHz.Hf(setting.w());
				}
			} else if (setting.w("ExtraPasswordPrompt")){
				if (setting.T()){
					return RHz.HB(extraPasswordPrompt);
				} else{
					extraPasswordPrompt = RHz.Hf(setting.w());
				}
			} else if (setting.w("ExtraPassword")){
				if (setting.T()){
					return RHz.HB(extraPassword);
				} else{
					extraPassword = RHz.Hf(setting.w());
				}
			} else if (setting.w("UpdateTerminalSize") && setting.T()){
				if (useTerminal){
					// With useTerminal false nothing is sent and "" is returned.
					q(kaf, O, base.q, base.J);
				}
			} else if (setting.w("StripANSI")){
				if (setting.T()){
					if (!h()){
						return "False";
					}
					return "True";
				} else{
					s(setting.U());
				}
			} else{
				return base.QZ(setting);
			}
			return "";
		}

		public string s(){
			return terminalType;
		}

		public void q(string value){
			terminalType = value;
		}

		protected internal override void Qr(){
			lock (((RHH) this).r){
				try{
					base.Qr();
					kaf = bV("session");
					if (useTerminal){
						// The terminal request goes on the same session channel before the shell
						// request at the next step.
						R(kaf, s(), O, base.q, base.J, RHz.HB(kag));
					}
					e(kaf, "shell", (string) null);
					if (shellPrompt.Length != 0 || (promptExpression != null && promptExpression.Length > 0)){
						// Only xk sets kah, so this loop waits for received output to match a
						// prompt.
						while (!kah){
							((iGH) this).p();
						}
					}
				} finally{
					// tr runs even when opening the channel or the wait throws.
					tr();
				}
			}
		}

		public override void xE(string command){
			lock (((RHH) this).r){
				try{
					// A null or empty command sends nothing, but tr still runs in the finally
					// block.
					if (command != null && command.Length > 0){
						if (!Ay()){
							h(((ReO) this).s(), ((ReO) this).X());
						}
						buffer.B();
						g();
						// Example: with I() giving "\r\n", "ls" is sent as "ls\r\n", and a command
						// already ending in "\r\n" is sent unchanged.
						if (!command.EndsWith(I(), StringComparison.Ordinal)){
							command += I();
						}
						base.Y = command;
						kaf.h(RHz.Hf(base.Y));
						if (shellPrompt.Length != 0 || (promptExpression != null && promptExpression.Length > 0)){
							while (!kah){
								((iGH) this).p();
							}
						}
					}
				} finally{
					tr();
				}
			}
		}

		public override void mj(int code, string text){
			if (events != null){
				events.Pk(code, text);
			}
		}

		public override void mZ(int code, string text){
			if (events != null){
				events.PP(code, text);
			}
		}

		public override void FG(int code, string text){
			if (events != null){
				events.Pd(code, text);
			}
		}

		public override void xQ(byte[] data){
			if (events != null){
				events.yZ(data);
			}
		}

		/// <summary>
		/// Data is forwarded to the owner first, and prompt matching runs only when some prompt is
		/// configured.
		/// </summary>
		public override void xk(byte[] data){
			if (events != null){
				events.rl(data);
			}
			if (shellPrompt.Length != 0 || (promptExpression != null && promptExpression.Length > 0)){
				buffer.U(data);
				// The extra user prompt is checked before the extra password prompt. kah changes
				// only in the last branch, so output that matches an extra prompt leaves kah as it
				// was.
				if (MatchesPrompt(buffer.h(), extraUserPrompt)){
					PF(AppendLineEnding(extraUser));
				} else if (MatchesPrompt(buffer.h(), extraPasswordPrompt)){
					PF(AppendLineEnding(extraPassword));
				} else{
					kah = (MatchesPrompt(buffer.h(), shellPrompt) || MatchesExpression(buffer.h(), promptExpression));
				}
				buffer.I(data);
			}
		}

		/// <summary>
		/// Appends I() only when the text does not already end with it, so a stored "\r\n" is never
		/// doubled.
		/// </summary>
		private byte[] AppendLineEnding(byte[] text){
			string line = RHz.HB(text);
			if (!line.EndsWith(I(), StringComparison.Ordinal)){
				line += I();
			}
			return RHz.Hf(line);
		}

		/// <summary>
		/// An empty prompt never matches. That lets unset extra prompts stay inert.
		/// </summary>
		private bool MatchesPrompt(byte[] received, byte[] prompt){
			if (prompt.Length == 0){
				return false;
			}
			bool matched = RBV.v(received, prompt);
			if (!matched){
				int length;
				// Counts back over trailing bytes equal to 32, an ASCII space. Example: a 10-byte
				// buffer ending in two spaces gives length 8, and the comparison is retried on
				// those 8 bytes. The retry is skipped when there are no trailing spaces or when
				// every byte is a space.
				for (length = received.Length; length > 0 && received[length - 1] == 32; length--){
				}
				if (length > 0 && length < received.Length){
					byte[] trimmed = new byte[length];
					RBH.Y(received, 0, trimmed, 0, length);
					matched = RBV.v(trimmed, prompt);
				}
			}
			return matched;
		}

		private bool MatchesExpression(byte[] received, string expression){
			if (expression != null && expression.Length > 0){
				// Returns false for a null or empty expression. Otherwise the received bytes are
				// decoded with RHz.HB and tested against an RBT built from the expression.
				RBT pattern = new RBT(expression, 2);
				return pattern.g(RHz.HB(received));
			}
			return false;
		}
	}
}
