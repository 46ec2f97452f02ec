/*
 * Declares one method that returns a project path as a String.
 */
using System;


namespace ElvoZo {
	
	public interface IGetProjectPath {
		public String GetProjectPath();
	}
}
