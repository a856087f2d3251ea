using System;
namespace Ixvazo
{
	
	
	/// <summary> Base class for segment and element descriptors.
	/// 
	/// </summary>
	internal abstract class FieldDefinitionBase:AtomBase
	{
		/// <summary>
		/// Subclasses report their kind here; a value of 2 marks a composite field.
		/// </summary>
		public abstract int GetFieldKind();
		public abstract int GetMaxLength();
		
		private System.String m_sName = "";
		private System.String m_sDescription = "";
		private System.String m_sUsage = "";
		
		private int m_nMinOccurs;
		
		private int m_nMaxOccurs;
		
		public FieldDefinitionBase()
		{
			// Defaults of 1 and 1 mean the item is required and occurs exactly once until set
			// otherwise.
			m_nMinOccurs = 1;
			m_nMaxOccurs = 1;
		}
		
		/// <summary> Reset the descriptor to an uninitialized state.</summary>
		public virtual void  Reset()
		{
			// Restores the same defaults as the constructor, so a reset descriptor counts as
			// required and single.
			m_nMinOccurs = 1;
			m_nMaxOccurs = 1;
			m_sUsage = "";
			m_sName = "";
			m_sDescription = "";
		}
		
		/// <summary>Maximum number of times this item may be repeated. </summary>
		/// <returns>The value of property MaxOccurs. </returns>
		public int GetMaxOccurs()
		{
			return m_nMaxOccurs;
		}
		
		/// <summary>Maximum number of times this item may be repeated. </summary>
		/// <param name="nMax"></param>
		public void  SetMaxOccurs(int nMax)
		{
			// No check is made against the minimum, so callers keep min no greater than max
			// themselves.
			m_nMaxOccurs = nMax;
		}
		
		public int GetMinOccurs()
		{
			return m_nMinOccurs;
		}
		
		public void  SetMinOccurs(int nMin)
		{
			m_nMinOccurs = nMin;
		}
		
		public System.String GetValue()
		{
			return m_sName;
		}
		public void  SetValue(System.String sName)
		{
			m_sName = sName;
		}
		public System.String GetLabel()
		{
			return m_sDescription;
		}
		public void  SetLabel(System.String sDesc)
		{
			m_sDescription = sDesc;
		}
		public System.String GetNote()
		{
			return m_sUsage;
		}
		public void  SetNote(System.String sUsage)
		{
			m_sUsage = sUsage;
		}
		public bool IsOptional()
		{
			// An item counts as optional only when its minimum occurrence is 0 or lower.
			return this.GetMinOccurs() <= 0;
		}
		public System.String GetDisplayText()
		{
			// The description wins when it is non-empty; otherwise the name is shown. Example: an
			// empty description with name "DXS01" shows "DXS01".
			if (m_sDescription != null && m_sDescription.Length > 0)
			{
				return m_sDescription;
			}
			return m_sName;
		}
		
		public virtual bool IsEqualTo(FieldDefinitionBase d)
		{
			// Compares the name, description, usage and both occurrence limits; the field kind and
			// the base data are not compared.
			return (m_sName.Equals(d.m_sName) && m_sDescription.Equals(d.m_sDescription) && m_nMinOccurs == d.m_nMinOccurs && m_nMaxOccurs == d.m_nMaxOccurs && m_sUsage.Equals(d.m_sUsage));
		}
		
		public bool IsComposite()
		{
			return GetFieldKind() == 2;
		}
		
		public virtual XmlNode GetChildElements()
		{
			return null;
		}
		
		/// <summary> Copy the contents of a descriptor into this descriptor.  All contents of this
		/// descriptor are replaced by the contents of the given descriptor.
		/// 
		/// </summary>
		/// <param name="fxbTemplate">Descriptor from which to copy.
		/// </param>
		public virtual void  CopyFrom(FieldDefinitionBase fxbTemplate)
		{
			// Base data is copied first, then every field here is overwritten, so nothing from the
			// previous state survives.
			base.CopyBaseFrom(fxbTemplate);
			this.m_sName = fxbTemplate.m_sName;
			this.m_sDescription = fxbTemplate.m_sDescription;
			this.m_sUsage = fxbTemplate.m_sUsage;
			this.m_nMinOccurs = fxbTemplate.GetMinOccurs();
			this.m_nMaxOccurs = fxbTemplate.GetMaxOccurs();
		}
	}
}
