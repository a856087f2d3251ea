/*
 * Empty IPriorityWriter callbacks for FileWriterWrapper listeners; a subclass overrides only the
 * ones it needs.
 */
using System;

namespace Ixvazo
{
internal abstract class WriterListenerBase : IPriorityWriter
{
public virtual void OnError(int code, System.String message)
{
}
public virtual void OnData(byte[] data)
{
}
public virtual void OnRecordWritten(int code, System.String name, int index, System.String tag, System.String value, System.String text, int flags)
{
}
}
}
