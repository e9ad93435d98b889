/*
 * Declares a two-value enum with the members Click and Release.
 */
namespace QuickWheel;

public enum SendMode { Click, Release }
