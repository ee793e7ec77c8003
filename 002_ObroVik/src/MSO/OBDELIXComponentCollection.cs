using System;
using System.Collections;

namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the runtime's child collections (command bar controls, ribbon controls,
	/// Excel function and parameter descriptors): an ordered list of TItem that belongs to an
	/// Owner and tells each item which collection holds it. Adding, inserting or setting an item
	/// joins it to this collection; removing it or clearing the collection lets it go, unless it
	/// has meanwhile joined another collection (the editors copy a collection, give the copy to
	/// the owner, then clear the old one).
	/// </summary>
	public abstract class OBDELIXComponentCollection<TOwner, TItem> : CollectionBase, IDisposable
		where TOwner : class
		where TItem : class
	{
		private TOwner owner;

		protected OBDELIXComponentCollection(TOwner owner)
		{
			this.owner = owner;
		}

		public TOwner Owner
		{
			get { return this.owner; }
		}

		public TItem this[int index]
		{
			get { return (TItem)this.List[index]; }
			set { this.List[index] = value; }
		}

		public int Add(TItem item)
		{
			return this.List.Add(item);
		}

		public void Insert(int index, object item)
		{
			this.List.Insert(index, item);
		}

		public void Remove(TItem item)
		{
			this.List.Remove(item);
		}

		public int IndexOf(TItem item)
		{
			return this.List.IndexOf(item);
		}

		public bool Contains(TItem item)
		{
			return this.List.Contains(item);
		}

		/// <summary>Gives the collection to a new owner and joins its items to it again.</summary>
		internal void SetOwner(TOwner newOwner)
		{
			this.owner = newOwner;
			foreach (TItem item in this.InnerList)
				this.SetItemCollection(item, this);
		}

		/// <summary>
		/// Joins the item to this collection (collection = this) or lets it go (null); for items
		/// that know the collection holding them.
		/// </summary>
		protected virtual void SetItemCollection(TItem item, OBDELIXComponentCollection<TOwner, TItem> collection)
		{
		}

		protected virtual OBDELIXComponentCollection<TOwner, TItem> GetItemCollection(TItem item)
		{
			return null;
		}

		protected void CopyTo(OBDELIXComponentCollection<TOwner, TItem> target)
		{
			foreach (TItem item in this.InnerList.ToArray())
				target.Add(item);
		}

		public void Dispose()
		{
			this.InnerList.Clear();
			this.owner = null;
		}

		protected override void OnValidate(object value)
		{
			base.OnValidate(value);
			if (!(value is TItem))
				throw new ArgumentException("The collection takes " + typeof(TItem).Name + " items only.", "value");
		}

		protected override void OnInsertComplete(int index, object value)
		{
			this.SetItemCollection((TItem)value, this);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			this.Leave((TItem)oldValue);
			this.SetItemCollection((TItem)newValue, this);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			this.Leave((TItem)value);
		}

		protected override void OnClear()
		{
			foreach (TItem item in this.InnerList)
				this.Leave(item);
		}

		private void Leave(TItem item)
		{
			if (item != null && this.GetItemCollection(item) == this)
				this.SetItemCollection(item, null);
		}
	}
}
