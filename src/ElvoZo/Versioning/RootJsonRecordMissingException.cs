/*
 * Exception with a fixed message about updated JSON lacking a root record, and a heading directing
 * reports to technical support.
 */
using System;

using QuariLia;

namespace ElvoZo.Versioning
{
    public class RootJsonRecordMissingException : Exception, IExceptionHeading
    {
        public RootJsonRecordMissingException() : base("The updated json must have a json record at the root.")
        {
        }

        public string GetHeading()
        {
            return "Please report to GameMaker Technical Support";
        }
    }
}
