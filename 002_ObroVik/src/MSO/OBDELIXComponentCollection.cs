using System;
using System.Collections;

namespace ObroVik.MSO
{
	/// <summary>
	/// The common part of the runtime's child collections (command bar controls, ribbon controls,
	/// Excel function and parameter descriptors, a module's lists): an ordered list of TItem that
	/// belongs to an Owner. For items that know the collection holding them (the accessors given
	/// to the constructor), adding, inserting or setting an item joins it to this collection;
	/// removing it or clearing the collection lets it go, unless it has meanwhile joined another
	/// collection (the editors copy a collection, give the copy to the owner, then clear the old
	/// one).
	/// </summary>
	public abstract class OBDELIXComponentCollection<TOwner, TItem> : CollectionBase, IDisposable
		where TOwner : class
		where TItem : class
	{
		private TOwner owner;
		private readonly Func<TItem, object> getItemCollection;
		private readonly Action<TItem, object> setItemCollection;

		protected OBDELIXComponentCollection(TOwner owner)
			: this(owner, null, null)
		{
		}

		protected OBDELIXComponentCollection(TOwner owner, Func<TItem, object> getItemCollection, Action<TItem, object> setItemCollection)
		{
			this.owner = owner;
			this.getItemCollection = getItemCollection;
			this.setItemCollection = setItemCollection;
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

		/// <summary>
		/// A new collection of the same kind and owner holding the same items in the same order
		/// (the items join the copy).
		/// </summary>
		public OBDELIXComponentCollection<TOwner, TItem> Copy()
		{
			OBDELIXComponentCollection<TOwner, TItem> copy = (OBDELIXComponentCollection<TOwner, TItem>)Activator.CreateInstance(this.GetType(), this.owner);
			this.CopySettingsTo(copy);
			foreach (TItem item in this.InnerList.ToArray())
				copy.Add(item);
			return copy;
		}

		/// <summary>Gives the collection to a new owner and joins its items to it again.</summary>
		internal void SetOwner(TOwner newOwner)
		{
			this.owner = newOwner;
			foreach (TItem item in this.InnerList)
				this.Join(item);
		}

		/// <summary>Copies what a kind of collection holds besides its items.</summary>
		protected virtual void CopySettingsTo(OBDELIXComponentCollection<TOwner, TItem> copy)
		{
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
			this.Join((TItem)value);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			this.Leave((TItem)oldValue);
			this.Join((TItem)newValue);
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

		private void Join(TItem item)
		{
			if (this.setItemCollection != null)
				this.setItemCollection(item, this);
		}

		private void Leave(TItem item)
		{
			if (item != null && this.getItemCollection != null && this.getItemCollection(item) == this)
				this.setItemCollection(item, null);
		}
	}
}
