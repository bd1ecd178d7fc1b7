/*
 * Writes timestamped lines, sending WriteLine to standard output (formatting first when given
 * arguments) and WriteLine2 to standard error.
 */
using System;

namespace IModule
{
	/// <summary>
	/// サーバのコンソール出力。WriteLine2はエラー処理の経過を標準エラーへ出す。
	/// </summary>
	public static class MyConsole
	{
		public static void WriteLine(string message)
		{
			Console.WriteLine("{0} {1}", DateTime.Now, message);
		}

		public static void WriteLine(string format, params object[] args)
		{
			WriteLine(string.Format(format, args));
		}

		public static void WriteLine2(string message)
		{
			Console.Error.WriteLine("{0} {1}", DateTime.Now, message);
		}
	}
}
