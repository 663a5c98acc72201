/*
 * Maps the LocalMessages table to a record holding a user ID, a page number and several serialized
 * text columns. Init hands the nested updater type to DBHelper.UpdateTableSchema, and that
 * updater's static constructor registers the CREATE TABLE step.
 */
using BLToolkit.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BLToolkit.Data.Linq;
using BLToolkit.Data.DataProvider;
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;

namespace PRILATO.Common.DBRepositories
{
	[TableName(Name = "LocalMessages")]
	public class LOCALMESSAGES : ModelBase<LOCALMESSAGES>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void Init(DBConnectionPool connPool)
		{
			// Must run before LOCALMESSAGES rows are read or written, because it applies the table
			// schema through the given pool.
			DBHelper.UpdateTableSchema<LOCALMESSAGESUpdater>(connPool);
		}

		/// <summary>
		/// The key column matches the PK_LocalMessages constraint in the CREATE TABLE statement.
		/// </summary>
		[PrimaryKey(0)]
		[Required]
		public long ID { get; set; }

		[Required]
		public int UserID { get; set; }

		[Required]
		public int Page { get; set; }

		[Required]
		public string TbMessageSerialized { get; set; }

		[Required]
		public string TbNoticeSerialized { get; set; }

		[Required]
		public string TbReadRecordSerialized { get; set; }

		[Required]
		public string UpdateTime { get; set; }

		[Required]
		public string TbUserInfoSerialized { get; set; }

		[Required]
		public string TbConversationInfoSerialized { get; set; }

		/// <summary>
		/// Holds the ordered schema steps for this table, kept in the Actions and Versions entries
		/// under its own type.
		/// </summary>
		private class LOCALMESSAGESUpdater : DBPartUpdater<LOCALMESSAGESUpdater>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public LOCALMESSAGESUpdater()
			{ }

			[MethodImpl(MethodImplOptions.NoInlining)]
			static LOCALMESSAGESUpdater()
			{
				// A new empty list is stored before AddUpdateAction, so the CREATE TABLE step is
				// the only action for this type.
				Actions[typeof(LOCALMESSAGESUpdater)] = new List<UpdateAction>();
				Versions[typeof(LOCALMESSAGESUpdater)] = 0;
				// Every column is NOT NULL, which matches the Required attribute on each property.
				AddUpdateAction(typeof(LOCALMESSAGESUpdater), @"CREATE TABLE [LocalMessages](
[ID] [Integer] NOT NULL,
[UserID] [Integer] NOT NULL, 
[Page] [Integer] NOT NULL,
[TbMessageSerialized] [Text] NOT NULL, 
[TbNoticeSerialized] [Text] NOT NULL,
[TbReadRecordSerialized] [Text] NOT NULL, 
[UpdateTime] [Datetime] NOT NULL, 
[TbUserInfoSerialized] [Text] NOT NULL, 
[TbConversationInfoSerialized] [Text] NOT NULL,
CONSTRAINT [PK_LocalMessages] PRIMARY KEY ([ID])) ");
			}
		}
	}
}
