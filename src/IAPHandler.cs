/*
 * Delegates reading a BinaryReader, by class name or by id returning bool.
 */
using UnityEngine;

public delegate void ParseClassCallbackType(string classname, System.IO.BinaryReader br);
public delegate bool ParseBinCallbackType(System.IO.BinaryReader br, string id);
