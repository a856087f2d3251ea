/*
 * Implements IPublishSender with empty virtual callbacks, so a subclass can override just the
 * events it needs. It can then be passed as the listener to DocumentParserWrapper, whose Write*
 * methods call these members.
 */
using System;

namespace Ixvazo
{
internal abstract class ParserListenerBase : IPublishSender
{
public virtual void OnSegmentStart(System.String name, System.String tag, int index, System.String value)
{
}
public virtual void OnElementData(System.String name, System.String tag, System.String value)
{
}
public virtual void OnEnd()
{
}
public virtual void OnSegmentEnd(System.String name, System.String tag, int index, System.String value)
{
}
/// <summary>
/// Errors arrive here as a code and message and are ignored unless a subclass overrides this
/// method.
/// </summary>
public virtual void OnError(int code, System.String message)
{
}
public virtual void OnWarning(System.String name, System.String message)
{
}
public virtual void OnEnvelopeStart(System.String name, System.String tag, System.String type, System.String value)
{
}
public virtual void OnEnvelopeData(System.String name, System.String tag, System.String value)
{
}
public virtual void OnEnvelopeEnd(System.String name, System.String tag, System.String value)
{
}
public virtual void OnDocumentStart(System.String name)
{
}
public virtual void OnHeaderRead(System.String name, System.String tag, System.String type, System.String value)
{
}
public virtual void OnRecordRead(int code, System.String name, int index, System.String tag, System.String value, System.String type, System.String text, int flags)
{
}
}
}
