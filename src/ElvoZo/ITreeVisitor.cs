using System;

namespace ElvoZo
{
	/// <summary>
	/// Children are passed as callbacks, so the visitor chooses when to visit them.
	/// </summary>
	public interface ITreeVisitor
	{
		void Null();
		void Bool(bool b);
		void String(string s);
		void Numeric(string numeric);

		void Record(Action visitFields);
		void Field(string fieldName, Action visitFieldValue);
		void Array(Action visitElements);
		void Element(Action visitElementValue);
	}
}
