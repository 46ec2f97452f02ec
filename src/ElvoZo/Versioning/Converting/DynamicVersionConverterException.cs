/*
 * Conversion failure, such as a root record lacking its dollar tag with no default given;
 * GetHeading supplies a fixed title above the detailed message.
 */
using ElvoZo.Versioning;
using QuariLia;
using System;
using System.ComponentModel.Design;
using System.Linq;

namespace ElvoZo.Versioning.Converting
{
	public class DynamicVersionConverterException : Exception, IExceptionHeading
	{
		public DynamicVersionConverterException(string message)
			: base(message)
		{
		}

		public string GetHeading()
		{
			return "Errors when trying to convert a resource file from one version to another.";
		}
	}
}
