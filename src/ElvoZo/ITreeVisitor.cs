using System;

namespace ElvoZo
{
	/// <summary>
	/// Children are passed as callbacks, so the visitor chooses when to visit them.
	/// Used by the serialisation reader and writer as the interface to the Json tree functional interface.
	/// Allows for the visitor pattern for converting the tree to a stream of 'tokens' which represent
	/// the schema description of the resource file to be read. The write operation is just the walk of
	/// the Json tree and does not use an Action instance as the C# compiler inlines the code for visit
	/// functions making the write happen much faster than what could be provided at runtime.
	/// </summary>
	public interface ITreeVisitor
	{
		/// <summary>
		/// Each call reports one token of the tree being walked, in document order.
		/// </summary>
		void Null();
		void Bool(bool b);
		void String(string s);
		/// <summary>
		/// The values arrive indirectly via UTF8ToNumeric, and thus have the value restrictions applied to them - see there for details.
		/// </summary>
		/// <param name="numeric">The text of the token</param>
		void Numeric(string numeric);

		/// <summary>
		/// Visit a json record, which itself is made up of fields, which have both names and values. Also present
		/// is an optional version field indication, specifying what the serialisation version of this record was
		/// when this resource file was serialised.
		/// After each field name, it is the client responsibility to then visit the field value (which my be a
		/// nested object or array of practically any degree of complexity).
		/// </summary>
		/// <param name="visitFields">Visit each field as if this where an iterator over all of the json tree structure.</param>
		void Record(Action visitFields);
		/// <summary>
		/// The visitor must call visitFieldValue itself, so the field's value is visited only once the
		/// name has been seen.
		/// </summary>
		void Field(string fieldName, Action visitFieldValue);
		/// <summary>
		/// Visit an actual ordered sequence of elements.
		/// After each visit to a sub element, it is the client responsibility to then visit the element value (which my
		/// be a nested object or array of practically any degree of complexity).
		/// </summary>
		/// <param name="visitElements">Visitor function as though this where an iterator over all elements of the json tree.</param>
		void Array(Action visitElements);
		/// <summary>
		/// As with Field, the visitor must call visitElementValue itself to visit the element's
		/// content.
		/// </summary>
		void Element(Action visitElementValue);
	}
}
