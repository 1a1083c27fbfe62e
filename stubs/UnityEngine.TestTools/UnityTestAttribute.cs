// Stands in for Unity's [UnityTest]: an NUnit test whose IEnumerator method runs as a coroutine on the
// engine stand-in's frames (EngineLoop.RunFrame) until it is done. An exception or a failed assert in
// it fails the test, and so does an error or exception logged while it runs; a test still
// running after 180 s of frames (Unity's default timeout) fails.
using System;
using System.Collections;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;

namespace UnityEngine.TestTools
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class UnityTestAttribute : NUnitAttribute, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod
	{
		readonly NUnitTestCaseBuilder _builder = new NUnitTestCaseBuilder();

		public TestMethod BuildFrom(IMethodInfo method, Test suite)
		{
			// An IEnumerator return value is what a [UnityTest] has; it is not a result to compare.
			var parms = new TestCaseParameters { ExpectedResult = null };
			return _builder.BuildTestMethod(method, suite, parms);
		}

		public TestCommand Wrap(TestCommand command) { return new UnityTestCommand(command); }

		sealed class UnityTestCommand : DelegatingTestCommand
		{
			const int kMaxFrames = (int)(180f / EngineLoop.kStep);

			public UnityTestCommand(TestCommand innerCommand) : base(innerCommand) { }

			public override TestResult Execute(TestExecutionContext context)
			{
				var test = (TestMethod)context.CurrentTest;
				LogScope logScope = LogScope.Begin();
				var routine = (IEnumerator)test.Method.MethodInfo.Invoke(context.TestObject, test.Arguments);
				Coroutine co = Coroutines.Start(routine, null, null);
				int frames = 0;
				while (!co.done && frames < kMaxFrames)
				{
					EngineLoop.RunFrame();
					frames++;
				}
				bool timedOut = !co.done;
				if (timedOut) (routine as IDisposable)?.Dispose();
				// Unity's runner goes on running frames after a test: work queued at its end (unloads) is done.
				EngineLoop.RunFrame();
				logScope.End();

				if (co.error != null)
					context.CurrentResult.RecordException(co.error);
				else if (timedOut)
					context.CurrentResult.SetResult(ResultState.Failure, "Test exceeded Timeout value of 180000ms");
				else if (logScope.failure != null)
					context.CurrentResult.SetResult(ResultState.Failure, logScope.failure);
				else if (context.CurrentResult.AssertionResults.Count > 0)
					context.CurrentResult.RecordTestCompletion();
				else
					context.CurrentResult.SetResult(ResultState.Success);
				return context.CurrentResult;
			}
		}
	}
}
