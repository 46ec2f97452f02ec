/*
 * Maps an offset in a file to a column and line, reading the file lazily.
 */
using System;
using System.IO;

using QuariLia;

namespace ElvoZo {
	public struct LazyFilePositionFinder {
		private String m_utf8FilePath;
		private Byte[]? m_fileImage;
		public LazyFilePositionFinder (String utf8FilePath) {
			m_fileImage = null;
			m_utf8FilePath = utf8FilePath;
		}
		public (UInt32 column, UInt32 line) OffsetToColumnAndLine(Int32 offset) {
			// The bytes are cached inside this struct value, so copies made before the first call
			// each reread the file.
			if (m_fileImage == null) {
				m_fileImage = File.ReadAllBytes(m_utf8FilePath);
			}
			return DocumentOperations.OffsetToColumnAndLine(m_fileImage, offset);
		}
	}
}
