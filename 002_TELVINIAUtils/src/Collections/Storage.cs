/*
 * Overlays nine value types at offset zero, so every field shares the same bytes and writing one
 * changes what the others read back.
 */
using System;
using System.Runtime.InteropServices;

namespace TELVINIA.Utils.Collections {
  [StructLayout(LayoutKind.Explicit)]
  internal struct Storage {
    [FieldOffset(0)] internal double _double;
    [FieldOffset(0)] internal int _int32;
    [FieldOffset(0)] internal bool _boolean;
    [FieldOffset(0)] internal byte _byte;
    [FieldOffset(0)] internal DateTime _dateTime;
    [FieldOffset(0)] internal decimal _decimal;
    [FieldOffset(0)] internal short _int16;
    [FieldOffset(0)] internal long _int64;
    [FieldOffset(0)] internal float _single;
  }
}
