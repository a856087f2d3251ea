/*
 * Implements IRetrySender with empty virtual callbacks for records, fields, blocks, tags,
 * attributes, binary, text and raw data. A subclass overrides only the ones it needs, and the rest
 * do nothing. Nothing is stored, so this base imposes no call order.
 */
namespace Ixvazo
{
internal abstract class DataSinkBase : IRetrySender
{
	public virtual void OnRecordStart(string name, int index, string text)
  	{
 	} // OnRecordStart

	public virtual void OnFieldValue(string name, string value, bool flag, long size, string data)
  	{
 	} // OnFieldValue

	public virtual void OnBlockStart(int index)
  	{
 	} // OnBlockStart

	public virtual void OnTag(int index, string value)
  	{
 	} // OnTag

	public virtual void OnAttributeValue(int index, string value)
  	{
 	} // OnAttributeValue

	public virtual void OnBinaryData(byte[] data, string name, string type, string text, bool[] flags)
  	{
 	} // OnBinaryData

	public virtual void OnTextValue(string text)
  	{
 	} // OnTextValue

	public virtual void OnBlockEnd(int index)
  	{
 	} // OnBlockEnd

	public virtual void OnRawData(int index, long offset, int length, byte[] data)
  	{
 	} // OnRawData
} // DataSinkBase




}
