/*
 * Declares getting and saving an AppDataRecord, and updating one property through a
 * caller-supplied action that receives the record and the value.
 */
using SelmeZa.Domain.Entities;


namespace SelmeZa.Common.Interfaces
{
	public interface IAppDataService
	{
		AppDataRecord GetAppData();
		void SaveAppData(AppDataRecord appDataRecord);
		void UpdateAppDataProperty<T>(System.Action<AppDataRecord, T> updateAction, T value);
	}
}
