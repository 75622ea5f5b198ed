/*
 * Shared interactions that view models raise to report loading start, finish or failure;
 * BaseContentPage registers the handlers that answer them.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace MobileTimesheet
{
	public static class Interactions
	{
		public static Interaction<Unit, Unit> LoadingStarted { get; } =
			new Interaction<Unit, Unit>();

		public static Interaction<Unit, Unit> LoadingFinished { get; } =
			new Interaction<Unit, Unit>();

		public static Interaction<Exception, Unit> LoadingError { get; } =
			new Interaction<Exception, Unit>();
	}
}
