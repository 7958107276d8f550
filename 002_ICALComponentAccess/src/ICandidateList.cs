using System.Collections.Generic;

namespace ICAL.ComponentAccess
{
    /// <summary>
    /// 候補リスト拡張集合点部品
    /// </summary>
    public interface ICandidateList: IComponentWrapper
    {
        #region Properties ---------------------------------------------------

        /// <summary>
        /// 候補リスト名
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Total number of candidates
        /// </summary>
        int Count { get; }

        /// <summary>
        /// list of candidate
        /// </summary>
        ICandidate this[int index] { get; }

        /// <summary>
        /// Table component
        /// </summary>
        ITable Table { get; }

        #endregion

        #region Methods ------------------------------------------------------

        /// <summary>
        /// Sort all candidates by grade
        /// </summary>
        /// <param name="bestFirst">sort priority</param>
        void SortByWeight(bool bestFirst = true);

        /// <summary>
        /// 新規候補を追加する
        /// </summary>
        /// <returns>追加した候補の位置</returns>
        int Add(List<IWord> words);

        /// <summary>
        /// 指定位置から候補を削除する
        /// </summary>
        /// <param name="index">候補削除位置</param>
        void Remove(int index);

        /// <summary>
        /// 指定位置から候補を削除する
        /// </summary>
        /// <param name="index">候補削除位置リスト</param>
        void Remove(List<int> indexes);

        /// <summary>
        /// 候補リストをクリアする
        /// </summary>
        void Clear();

        #endregion
    }
}
