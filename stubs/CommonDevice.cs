// Stand-in for SolreTec.Common.Device, the cabinet's buttons.
namespace SolreTec.Common.Device
{
    public enum ECustomInputCode { PrimaryButton, SecondButton, DoubleButton, ScrollMoveUp, ScrollMoveDown }

    public enum EButtonMode { Down, Up }
}
