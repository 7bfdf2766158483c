using De.Lantavo.Common.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Keeps the active state and order of the entries of <see cref="LantavoActiveListXml{T}"/> in
    /// its "active_" file, so they outlive a list that is built anew at each start.
    /// </summary>
    public sealed partial class LantavoActiveListXml<T>
    {
        /// <inheritdoc />
        protected override void ApplyActiveState(T listEntry)
        {
            if (_idActiveList.CheckIsActive(listEntry.Id))
            {
                listEntry.IsActive = _idActiveList.GetIsActive(listEntry.Id);
                listEntry.Order = _idActiveList.GetOrder(listEntry.Id);
            }
        }

        /// <inheritdoc />
        protected override void StoreActiveState(T listEntry)
        {
            _idActiveList.SetIsActive(listEntry.Id, listEntry.IsActive, listEntry.Order);
        }

        /// <inheritdoc />
        protected override void OnEntriesChanged()
        {
            OnListChanged();
        }
    }
}
