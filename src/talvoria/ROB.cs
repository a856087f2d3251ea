using System;
using System.Linq;

using dizf.diyo;

namespace talvoria
{
    /// <summary>
    /// The interface for EXEC functionality.
    /// </summary>            
    internal sealed class ROB : Rew
    {
    private RUP events;
    
    /// <summary>
    /// Constructs a new Exec instance.
    /// </summary>
    /// <param name="readWriteLock">The object to lock on for the exclusive ability to read and write information; may be null.</param>
    /// <param name="wakeupSignal">The object to signal when ability to read and write information status changes; may be null.</param>
    public ROB(
        object readWriteLock,
        object wakeupSignal)
    : base(readWriteLock, wakeupSignal)
    {
    // The lock object is also used as the event sink when it implements RUP.
    if (readWriteLock is RUP)
    this.events = (RUP)readWriteLock;
    
    ((iGH)this).D(true);
        
        base.M(true);
        
        this.d = false;
    }

    /// <summary>
    /// Resets the state of the internal variables to their default values.
    /// </summary>
    public override void tC()
    {
        base.tC();

        this.d = false;
    }
    
    /// <exclude/>
    /// <summary>
    /// Sets the object to lock on for the exclusive ability to read and write information.
    /// This object should not be changed after a connection has been established.
    /// </summary>
    /// <param name="readWriteLock">The object to lock on for the exclusive ability to read and write information; may be null.</param>
    public override void kV(object readWriteLock)
    {
    if (readWriteLock is RUP)
        this.events = (RUP)readWriteLock;
        base.kV(readWriteLock);
    }

    /// <exclude/>
    /// <summary>
    /// Clears the references to attached and stored objects from the class.
    /// </summary>
    public override void Wu()
    {
        // Dropping the sink stops all later events from reaching the detached object.
        this.events = null;
        
        base.Wu();
    }
    
    /// <summary>
    /// Determines whether a remote command has yet to complete execution. Do not call during critical timing events.
    /// </summary>
    /// <returns>true if the remote command is still executing; false otherwise.</returns>
    public bool L()
    {
        return (this.kaf != null && !this.kaf.mx());
    }
    
    /// <exclude/>
    /// <summary>
    /// Gets a thread-safe property value of the attached SSH-2 transport object.
    /// </summary>
    /// <param name="getReq">a request-response object containing the name of the property and its returned value</param>
    /// <returns>the value of the property; empty string if none found</returns>
    protected internal override string QZ(RHB getReq)
    {
        if (getReq.w("CommandHasExited"))
        {
            return "" + this.kah;
        } else if (getReq.w("CloseStdIn"))
        {
            try
    		{
                WaitForExit();
            } finally
    		{
    			tr();
    		}
        } else
        {
            return base.QZ(getReq);
        }

        return "";
    }

    /// <summary>
    /// Begins execution of a remote command. Do not call during critical timing events.
    /// </summary>
    /// <param name="command">the command to execute</param>
    public override void xE(string command)
    {
        lock (((RHH)this).r)
        {
            // True when the connection is not up and C is positive; the finally block then calls
            // kH(false) after this call opened the connection.
            bool needsTransportLock = !Ay() && ((iGH)this).C > 0;
   
   			// A null or empty command is ignored with no error.
   			if (command == null || command.Length <= 0)
   			{
   				return;
   			}
    
    		try
    		{
    			g();
    
    			// Adds the I() terminator unless the command already ends with it.
    			if (!command
    				.EndsWith(
    					I(), System.StringComparison.Ordinal))
    			{
    				command += I();
    			}
    
    			this.Y = command;
    
    			if (!Ay())
    			{
    				this.kH(true);
    			}
    
    			// Waits until the connection is ready before opening a session.
    			while (!Ay())
   				{
   					((iGH)this).p();
   				}
    
    			if (((iGH)this).C == 0)
    			{
    				tr();
    			}
    
    			kaf = bV("session");
    
    			this.e(kaf, "exec", this.Y);
    
    			o();
    
    			if (!RHz.Lx(kae))
    			{
    				c(kae);
    			}

    			kaf.mN();
    
    			// With C positive the call blocks until the command exits; otherwise it returns
    			// while the command runs.
    			if (((iGH)this).C > 0)
    			{
    				WaitForExit();
    			}
    		} catch (System.Exception e)
    		{
    			string action = "Error executing command: " + RBi.U(e);
    			// For an interrupt (301) the original message is kept as it is.
    			if (e is RBi && ((RBi)e).U() == 301)
    			{
    				action = RBi.U(e);
    			}
    
    			kZ(new RBi(e, 1033, action));
    		} finally
    		{
    			if (needsTransportLock)
    			{
    				this.kH(false);
    			}
    
    			if (((iGH)this).C > 0)
    			{
    				this.tr();
    			}
    
    			((RHH)this).c();
    		}
        }
    }

    /// <summary>
    /// Ends execution of remote command (after attempting to close
    /// stdout and stderr).
    /// </summary>
    private void WaitForExit()
    {
        lock (((RHH)this).r)
        {
            // wait for exit status
            while (!this.kah)
            {
                ((iGH)this).p();
                
                if (this.kah)
                {
                    break;
                }
                
                // A disconnect before the exit status arrives ends the wait with code 1001.
                if (!Ay())
                {
                    this.kaf = null;
                    
                    string e = "Command execution failed: server disconnected before" +
                        " the process exited.";
                        
                    throw new RBi(1001, e);
                }
            }
            
            try
            {
                if (this.kaf != null)
                {
                    this.kaf.mq();
                }
            } catch (RBi e)
            {
                // Close errors are only reported; kaf is always cleared afterwards.
                this.FG(e.U(), e.T());
            } finally
            {
                this.kaf = null;
            }
        }
    }
    
    // do not call from request method
    public override void mj(int logLevel, string message)
    {
        if (this.events != null)
        {
            this.events.ES(logLevel, message);
        }
    }

    // do not call from request method
    public override void mZ(int logLevel, string text)
    {
        if (this.events != null)
        {
            this.events.Em(logLevel, text);
        }
    }

    // do not call from request method
    public override void FG(int type, string text)
    {
        if (this.events != null)
        {
            this.events.EG(type, text);
        }
    }

    // do not call from request method
    public override void xQ(byte[] bytes)
    {
        if (this.events != null)
        {
            this.events.NC(bytes);
        }
    }

    // do not call from request method
    public override void xk(byte[] bytes)
    {
        if (this.events != null)
        {
            this.events.NF(bytes);
        }
    }
    }
}
