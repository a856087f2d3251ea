namespace Ixvazo
{
	/// <summary>
	/// <para>
	/// <br/>  This class defines a struct of information about when to insert commas
	/// <br/>  on JSON generation.
	/// <br/>
	/// </para>
	/// </summary>
	internal sealed class ContainerScope
	{
			public int scopeKind;
			public int itemCount;
			/// <summary>
			/// 1 is the object state, expecting a property; kind 1 (array) starts in state 3
			/// instead.
			/// </summary>
			public int state = 1;

			public ContainerScope(int kind)
			{
					this.scopeKind = kind;
					if (kind == 1)
					{
							this.state = 3;
					}
			}

	}

}
