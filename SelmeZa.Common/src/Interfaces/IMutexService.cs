/*
 * Declares locks named by string, with Start, Lock, Unlock and LockState queries; implementations
 * are disposable.
 */
using SelmeZa.Domain.Entities;

using System;

namespace SelmeZa.Common.Interfaces
{
	public interface IMutexService : IDisposable
	{
		void Start();

		bool Lock(string mutex);

		void Unlock(string mutex);

		LockState IsLocked(string mutex);
	}
}
