/*
 * Defines the failures a command throws to the job operator. Each one carries a message id, a
 * details text and an exception category, which stays Other unless the four-argument constructor
 * sets it. Both subclasses pass 0 as messageId, except the NoLicenseException overload that takes
 * one.
 */
using System;

namespace IModule.JobCommandExceptions
{
	/// <summary>
	/// コマンドの失敗。JobOperatorが記録し、テンプレートのEXCEPTIONを適用する。
	/// </summary>
	public class JobCommandException : Exception
	{
		public string details;
		public uint messageId;
		public ExceptionType extype = ExceptionType.Other;
		/// <summary>イベントのXMLに出さない情報</summary>
		public string invisible;

		public JobCommandException(uint messageId, string message, string details) : base(message)
		{
			this.messageId = messageId;
			this.details = details;
		}

		public JobCommandException(ExceptionType extype, uint messageId, string message, string details)
			: this(messageId, message, details)
		{
			this.extype = extype;
		}
	}

	public class CanNotResumeException : JobCommandException
	{
		public CanNotResumeException() : base(0, "保存された状態から再開できません", null) { }
	}

	public class NoLicenseException : JobCommandException
	{
		public NoLicenseException(string message) : base(0, message, null) { }

		public NoLicenseException(string message, string details) : base(0, message, details) { }

		public NoLicenseException(uint messageId, string message) : base(messageId, message, null) { }
	}
}
