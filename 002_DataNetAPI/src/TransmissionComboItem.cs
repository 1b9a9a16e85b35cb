namespace DataNetAPI
{
    using System.ComponentModel;

    /// <summary>
    /// One entry of the transmission interval combo box: the number of samples between
    /// transmissions and the text shown for it.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class TransmissionComboItem
    {
        public byte NumberOfSamplesBetweenTransmissions;
        private string Text;

        public TransmissionComboItem(byte NumberOfSamplesBetweenTransmissions, string Text)
        {
            this.NumberOfSamplesBetweenTransmissions = NumberOfSamplesBetweenTransmissions;
            this.Text = Text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
