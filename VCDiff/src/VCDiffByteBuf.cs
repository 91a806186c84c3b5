/*
 * Growable byte buffer: the indexer and the sized GetBytes enlarge the backing array by copying,
 * so callers can write past the end.
 */
using System;

namespace VCDiff
{

  public class VCDiffByteBuf
  {
    protected byte[] _internal = null;
    protected UInt64 _size = 0;
    protected UInt64 _growthRate = 20;

    public VCDiffByteBuf(UInt64 initialSize)
    {
      this._internal = new byte[initialSize];
      this._size = initialSize;
    }

    public void AddRoomOnEnd(UInt64 numBytesToAdd)
    {
      // Copies the old bytes into a larger array; 10 bytes plus 20 gives 30, with the first 10
      // kept.
      byte[] data = new byte[_size + numBytesToAdd];
      for (UInt64 i = 0; i < _size; i++)
      { 
        data[i] = _internal[i];
      }
      _internal = data;
      _size += numBytesToAdd;
    }

    public UInt64 Length
    {
      get { return _size; }
    }

    public byte this[UInt64 index]
    {
      get 
      { 
        if (index >= 0 && index < _size)
        {
          return _internal[index];
        }
        // Reading at or past the end first grows the buffer by _growthRate (20) bytes.
        AddRoomOnEnd(this._growthRate);
        return _internal[index];
      }
      set 
      { 
        if (index >= 0 && index < _size)
        {
          _internal[index] = value;
        }
        else
        {
          AddRoomOnEnd(_growthRate);
          _internal[index] = value;
        }
      }
    }

    public byte[] GetBytes(UInt64 neededSize)
    {
      if (_size < neededSize)
      {
        // Grows only to neededSize; the returned array may be longer than asked, never shorter.
        AddRoomOnEnd(neededSize - _size);
      }
      
      return _internal; 
    }

    public byte[] GetBytes()
    {
      return _internal; 
    }

  }

}
