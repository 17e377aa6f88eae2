// Stand-in for Revit's API (RevitAPI.dll): transactions and failure handling. Nothing is rolled
// back; a commit hands the warnings posted since the start to the failures preprocessor and
// writes those left over where Revit would show them to the user.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public class Transaction : IDisposable
	{
		private readonly Document document;
		private FailureHandlingOptions failureHandlingOptions = new FailureHandlingOptions();

		public Transaction(Document document, string name)
		{
			this.document = document;
		}

		public void Start()
		{
			document.Failures.Clear();
		}

		public FailureHandlingOptions GetFailureHandlingOptions() => failureHandlingOptions;

		public void SetFailureHandlingOptions(FailureHandlingOptions options)
		{
			failureHandlingOptions = options;
		}

		public void Commit()
		{
			failureHandlingOptions.Preprocessor?.PreprocessFailures(new FailuresAccessor(document.Failures));
			foreach (string failure in document.Failures)
			{
				Console.WriteLine("Warning: " + failure);
			}
			document.Failures.Clear();
		}

		public void Dispose() { }
	}

	public class SubTransaction : IDisposable
	{
		public SubTransaction(Document document) { }

		public void Start() { }

		public void Commit() { }

		public void Dispose() { }
	}

	public class FailureHandlingOptions
	{
		internal IFailuresPreprocessor Preprocessor { get; private set; }

		public void SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
		{
			Preprocessor = preprocessor;
		}
	}

	public enum FailureProcessingResult { Continue }

	public interface IFailuresPreprocessor
	{
		FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
	}

	public class FailuresAccessor
	{
		private readonly List<string> warnings;

		internal FailuresAccessor(List<string> warnings)
		{
			this.warnings = warnings;
		}

		public void DeleteAllWarnings()
		{
			warnings.Clear();
		}
	}
}
