/*
 * Pairs a file portion's GMNode tree with its current version, required version and target type.
 */
using System;
using RenveLix;


namespace QuariLia;
public record ZALSATRADynamicVersionChangeAction(ZALSATRAFilePortion FilePortion, GMNode DynamicTree, int CurrentVersion, int VersionRequired, Type TypeRequired)
{ }
