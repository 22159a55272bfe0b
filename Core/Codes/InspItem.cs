/*
 * Stores one inspection item's text fields and two integer flags, and gathers such items in a
 * serializable, append-only list backed by an ArrayList, offering indexed reads, a count,
 * enumeration and array copying through ICollection.
 */
using System;
using System.Collections;

namespace Norbevik.Core.Codes
{
	/// <summary>
	///自主検査項目情報を格納するクラス
	/// </summary>
	[Serializable]
	public class InspItem
	{
		//申請種別
		public string PermitType;
		//項目コード
		public string Code;
		//項目区分
		public string Type;
		//項目名称
		public string Description;
		//読み
		public string Phonetic;
		//IVR出力名称
		public string IVRCode;
		//点検結果
		public string Result;
		//画像ファイル名
		public string FilePath;
		//合否フラグ
		public int PassFlag;
		//自動選択フラグ
		public int DefaultFlag;
	}

	/// <summary>
	/// 項目情報を格納する配列のコレクションクラス
	/// </summary>
	[Serializable]
	public class InspList : ICollection
	{
		//初期化
		ArrayList InspArray = new ArrayList();

		//インデックス
        public InspItem this[int index]
        {
            // Read-only indexer; an index outside 0..Count-1 makes ArrayList throw
            // ArgumentOutOfRangeException.
            get { return (InspItem)this.InspArray[index]; }
        }

        public void CopyTo(Array a, int index)
        {
            this.InspArray.CopyTo(a, index);
        }

        public int Count
        {
            get { return this.InspArray.Count; }
        }

        public object SyncRoot
        {
            // Returns the list itself as the lock object, since IsSynchronized reports false and
            // callers must lock themselves.
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public IEnumerator GetEnumerator()
        {
            // Calling Add while this enumerator is in use makes it throw
            // InvalidOperationException.
            return this.InspArray.GetEnumerator();
        }

        //追加
        public void Add(InspItem newInspItem)
        {
            // Null items and duplicates are accepted as is.
            this.InspArray.Add(newInspItem);
        }
	}
}
