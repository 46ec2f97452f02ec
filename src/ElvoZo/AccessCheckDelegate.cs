/*
 * Delegate type that is given a referrer path and a referee path, and returns an Exception.
 */
namespace ElvoZo;

public delegate Exception AccessCheckDelegate<TFilePath>(TFilePath referrer, TFilePath referee);
