using System;

namespace Newtonsoft.Json
{
	/// <summary>
	/// Instructs the <see cref="JsonSerializer"/> how to serialize the collection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
	public sealed class JsonArrayAttribute : JsonContainerAttribute
	{
		/// <summary>
		/// Defaults to false, so null items are disallowed unless set through the property or the
		/// bool constructor.
		/// </summary>
		private bool _allowNullItems;

		/// <summary>
		/// Gets or sets a value indicating whether null items are allowed in the collection.
		/// </summary>
		/// <value><c>true</c> if null items are allowed in the collection; otherwise, <c>false</c>.</value>
		public bool AllowNullItems
		{
			get { return _allowNullItems; }
			set { _allowNullItems = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class.
		/// </summary>
		public JsonArrayAttribute()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class with a flag indicating whether null items are allowed in the collection.
		/// </summary>
		/// <param name="allowNullItems"><c>true</c> if null items are allowed in the collection; otherwise, <c>false</c>.</param>
		public JsonArrayAttribute(bool allowNullItems)
		{
			// Only this constructor sets the flag at construction. The id constructor passes the
			// id to the base container attribute and leaves the flag false.
			_allowNullItems = allowNullItems;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class with the specified container Id.
		/// </summary>
		/// <param name="id">The container Id.</param>
		public JsonArrayAttribute(string id) : base(id)
		{
		}
	}

	/// <summary>
	/// Instructs the <see cref="JsonSerializer"/> to use the specified constructor when creating the object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false)]
	public sealed class JsonConstructorAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="JsonConstructorAttribute"/> class.
		/// </summary>
		public JsonConstructorAttribute()
		{
		}
	}
}
