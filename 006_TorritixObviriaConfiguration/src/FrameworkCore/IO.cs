// Rebuilt helpers of the missing Torritix.Obviria.FrameworkCore assembly: only the members this part calls.
using System;

namespace Torritix.Obviria.FrameworkCore.IO
{
	public interface IPathSeparator
	{
		char Separator { get; }
	}

	public struct BackSlash : IPathSeparator
	{
		public char Separator { get { return '\\'; } }
	}

	/// <summary>
	/// A path whose parts are split by the separator TSep stands for.
	/// </summary>
	public struct Path<TSep> where TSep : struct, IPathSeparator
	{
		private static readonly char _Separator = default(TSep).Separator;
		private readonly string _Path;

		public Path(string path)
		{
			_Path = path ?? throw new ArgumentNullException(nameof(path));
		}

		public Path<TSep> TrimEnd()
		{
			return new Path<TSep>(_Path.TrimEnd(_Separator));
		}

		public override string ToString()
		{
			return _Path;
		}

		public static explicit operator string(Path<TSep> path)
		{
			return path._Path;
		}

		/// <summary>
		/// The parts without the empty ones, so \Ui\Prop gives { "Ui", "Prop" }.
		/// </summary>
		public static explicit operator string[](Path<TSep> path)
		{
			return path._Path.Split(new[] { _Separator }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
