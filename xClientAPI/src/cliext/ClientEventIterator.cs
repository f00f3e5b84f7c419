/*
 * Random-access cursor over an EventVector, held as the container reference plus an integer
 * offset, so copying the struct copies the position. Every move (next, prev, move, operator + and
 * the indexer) checks the new offset against 0 through _Mysize inclusive, so the end position one
 * past the last element is reachable but anything beyond throws InvalidOperationException.
 * Equality, distance and ordering accept only iterators on the same container and otherwise throw
 * ArgumentException. The constructor and the implicit operator convert between this struct and the
 * generic ContainerRandomAccessIterator.
 */
using System;
using Microsoft.VisualC.StlClr.Generic;
using cliext.impl;
using xClientAPI;

namespace cliext;

internal struct ClientEventIterator : IRandomAccessIterator<eClientEvent>
{
	internal EventVector _Mycont;
	internal int _Myoffset;

	public ClientEventIterator(ContainerRandomAccessIterator<eClientEvent> _Right)
	{
		// The cast throws InvalidCastException if the source iterator's container is not an
		// EventVector.
		_Mycont = (EventVector)_Right.container();
		_Myoffset = _Right.get_bias();
	}

	public ClientEventIterator(EventVector _Cont, int _Offset)
	{
		_Mycont = _Cont;
		_Myoffset = _Offset;
	}

	public static implicit operator ContainerRandomAccessIterator<eClientEvent>(ClientEventIterator _Left)
	{
		return new ContainerRandomAccessIterator<eClientEvent>((IRandomAccessContainer<eClientEvent>)_Left._Mycont, _Left._Myoffset);
	}

	public int get_bias()
	{
		return _Myoffset;
	}

	public object get_node()
	{
		return null;
	}

	public bool valid()
	{
		// An offset equal to _Mysize counts as valid because it is the end position; a null
		// container gives false rather than throwing.
		return _Mycont != null && 0 <= _Myoffset && _Myoffset <= _Mycont._Mysize;
	}

	public object container()
	{
		return _Mycont;
	}

	public void next()
	{
		int offset = _Myoffset + 1;
		// The end position is allowed but not passed: with size 3, stepping from offset 3 to 4
		// throws and the offset stays 3.
		if (!(0 <= offset && offset <= _Mycont._Mysize))
		{
			throw new InvalidOperationException();
		}
		_Myoffset = offset;
	}

	public bool equal_to(IInputIterator<eClientEvent> _Right)
	{
		if (_Mycont != null && (object)_Mycont == _Right.container())
		{
			// Only offsets are compared; _Right must also report a null node to be equal.
			return _Myoffset == _Right.get_bias() && _Right.get_node() == null;
		}
		// Iterators on different containers, or on a null container, cannot be compared.
		throw new ArgumentException();
	}

	public ref eClientEvent get_cref()
	{
		return ref _Mycont.at(_Myoffset);
	}

	public ref eClientEvent get_ref()
	{
		return ref _Mycont.at(_Myoffset);
	}

	public void prev()
	{
		int offset = _Myoffset - 1;
		// Stepping back from offset 0 gives -1, which throws and leaves the iterator at the start.
		if (!(0 <= offset && offset <= _Mycont._Mysize))
		{
			throw new InvalidOperationException();
		}
		_Myoffset = offset;
	}

	public int move(int _Offset)
	{
		// The offset is only stored once the check passes: offset 2 moved by -5 gives -3, which
		// throws and leaves 2.
		int offset = _Myoffset + _Offset;
		if (!(0 <= offset && offset <= _Mycont._Mysize))
		{
			throw new InvalidOperationException();
		}
		_Myoffset = offset;
		return offset;
	}

	public int distance(IRandomAccessIterator<eClientEvent> _Right)
	{
		if (_Mycont != null && (object)_Mycont == _Right.container())
		{
			// Positive when this iterator is after _Right; offsets 5 and 2 give 3.
			return _Myoffset - _Right.get_bias();
		}
		throw new ArgumentException();
	}

	public bool less_than(IRandomAccessIterator<eClientEvent> _Right)
	{
		if (_Mycont != null && (object)_Mycont == _Right.container())
		{
			return _Myoffset < _Right.get_bias();
		}
		throw new ArgumentException();
	}

	public static ref eClientEvent op_PointerDereference(ref ClientEventIterator _Left)
	{
		return ref _Left.get_ref();
	}

	public static ClientEventIterator operator +(ClientEventIterator _Left, int _Right)
	{
		// _Left is a copy, so the caller's iterator keeps its position.
		ClientEventIterator result = _Left;
		result.move(_Right);
		return result;
	}

	public eClientEvent this[int _Pos]
	{
		get
		{
			// Works on a copy so that reading or writing [n] leaves this iterator's own offset
			// unchanged.
			ClientEventIterator position = this;
			position.move(_Pos);
			return position.get_ref();
		}
		set
		{
			ClientEventIterator position = this;
			position.move(_Pos);
			position.get_ref() = value;
		}
	}

	/// <summary>
	/// The explicit interface members forward to the public methods above.
	/// </summary>
	int IBaseIterator<eClientEvent>.get_bias()
	{
		return _Myoffset;
	}

	object IBaseIterator<eClientEvent>.get_node()
	{
		return null;
	}

	bool IBaseIterator<eClientEvent>.valid()
	{
		return valid();
	}

	object IBaseIterator<eClientEvent>.container()
	{
		return _Mycont;
	}

	void IBaseIterator<eClientEvent>.next()
	{
		next();
	}

	bool IInputIterator<eClientEvent>.equal_to(IInputIterator<eClientEvent> _Right)
	{
		return equal_to(_Right);
	}

	ref eClientEvent IInputIterator<eClientEvent>.get_cref()
	{
		return ref get_cref();
	}

	ref eClientEvent IOutputIterator<eClientEvent>.get_ref()
	{
		return ref get_ref();
	}

	void IBidirectionalIterator<eClientEvent>.prev()
	{
		prev();
	}

	int IRandomAccessIterator<eClientEvent>.move(int _Offset)
	{
		return move(_Offset);
	}

	int IRandomAccessIterator<eClientEvent>.distance(IRandomAccessIterator<eClientEvent> _Right)
	{
		return distance(_Right);
	}

	bool IRandomAccessIterator<eClientEvent>.less_than(IRandomAccessIterator<eClientEvent> _Right)
	{
		return less_than(_Right);
	}
}
