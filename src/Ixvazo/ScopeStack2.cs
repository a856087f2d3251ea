/*
 * Tracks the open JSON containers for JsonWriter.WriteElement as a stack of ContainerScope
 * entries, each holding its own state and item count. GetState and SetState fall back to rootState
 * whenever no container is open.
 */
namespace Ixvazo
{
	internal sealed class ScopeStack2
	{
			private ObjectList scopes = new ObjectList();
			private ContainerScope current;
			private int rootState; // Default is 0(Start)

			public void PushScope(int kind)
			{
					// Only kinds 0 (object, starting in state 1) and 1 (array, starting in state
					// 3) are pushed; any other kind is ignored.
					if (kind == 0 || kind == 1) // It is an array or object, push it to the stack.
					{
							this.scopes.Add(new ContainerScope(kind));
							this.current = (ContainerScope)this.scopes.Get(this.scopes.GetCount() - 1);
					}
			}

			public void PopScope()
			{
					if (this.scopes.GetCount() > 0)
					{
							this.scopes.RemoveIndex(this.scopes.GetCount() - 1);
							this.current = (this.scopes.GetCount() > 0) ? (ContainerScope)this.scopes.Get(this.scopes.GetCount() - 1) : null;
							// Closing the last container marks the root as complete (4), which
							// GetState then reports and IsEmpty treats as not empty.
							if (this.current == null)
							{
									this.rootState = 4;
							}
					}
			}

			/// <summary>
			/// Needs an open container; WriteElement checks HasScope first or calls this only in
			/// state 1 or 3, which exist only inside a scope.
			/// </summary>
			public void IncrementCount()
			{
					this.current.itemCount++;
			}

			public int GetItemCount()
			{
					return this.current.itemCount;
			}

			public int GetDepth()
			{
					return this.scopes.GetCount();
			}

			public bool HasScope()
			{
					return current != null;
			}

			public bool IsEmpty()
			{
					return this.current == null && this.scopes.GetCount() == 0 && this.rootState == 0;
			}

			public void Clear()
			{
					this.scopes.Clear();
					this.current = null;
					this.rootState = 0; // Default is 0(Start)
			}

			public int GetState()
			{
					if (this.current == null)
					{
							return this.rootState;
					}
					return this.current.state;
			}

			public void SetState(int state)
			{
					if (this.current != null)
					{
							this.current.state = state;
					}
					else
					{
							this.rootState = state;
					}
			}
	}

}
