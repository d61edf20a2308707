using System;
using System.Collections.Generic;
using FormulaMath.UDF;

namespace FormulaMath.Models.Documentation
{
    /// <summary>
    /// Listens to the cell monitor and raises the change-monitor id of a watched cell when the cell's value
    /// changes, so the Word content made from it can be refreshed. Changes are ignored while offsets are updated.
    /// </summary>
    public sealed class DocumentAutoChecker : IDisposable
    {
        public delegate void TriggerEvent(long changeMonitorId);

        public TriggerEvent OnTrigger;

        private readonly IDictionary<string, long> changeMonitorIdsByAddress;

        public DocumentAutoChecker(IDictionary<string, long> changeMonitorIdsByAddress)
        {
            this.changeMonitorIdsByAddress = changeMonitorIdsByAddress;
            CellMonitorFunctions.RangeValueChangedEvent += OnRangeValueChanged;
        }

        public bool IsInOffsetUpdateMode { get; set; }

        private void OnRangeValueChanged(string rangeAddress, object value)
        {
            if (!IsInOffsetUpdateMode && changeMonitorIdsByAddress.TryGetValue(rangeAddress, out long id))
                OnTrigger?.Invoke(id);
        }

        public void Dispose()
        {
            CellMonitorFunctions.RangeValueChangedEvent -= OnRangeValueChanged;
        }
    }
}
