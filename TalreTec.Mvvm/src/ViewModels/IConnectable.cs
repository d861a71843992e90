/*
 * Connect takes a scheduler and returns an IDisposable for the connection.
 */
using System;
using System.Reactive.Concurrency;

namespace TalreTec.Mvvm.ViewModels
{
	public interface IConnectable
	{
		IDisposable Connect(IScheduler scheduler);
	}
}
