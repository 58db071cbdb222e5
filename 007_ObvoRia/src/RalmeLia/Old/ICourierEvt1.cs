/*
 * Declares callbacks for finished login, upload setup, profile, signup info, status and transfer
 * steps, each given an event id, plus per-file percentage progress.
 */
using System.Runtime.InteropServices;

namespace RalmeLia.Old
{
    /// <summary>
    /// ComVisible(false) keeps this interface hidden from COM clients even though its members carry
    /// DispIds.
    /// </summary>
    [ComVisible(false)]
    public interface ICourierEvt1
    {

    [DispId(1)]
        void SetLoginCompleted(string eventId);

    [DispId(2)]
        void SetSavedLoginCompleted(string eventId);

    [DispId(3)]
        void InitUploadCompleted(string eventId);

    [DispId(4)]
        void ReInitUploadCompleted(string eventId);

    [DispId(5)]
        void GetProfileCompleted(string eventId);

    [DispId(6)]
        void GetSignupInfoCompleted(string eventId);

    [DispId(7)]
        void GetStatusCompleted(string eventId);

    [DispId(8)]
        void TransferFileCompleted(string eventId);

    [DispId(9)]
        void TransferFileProgress(string fileId, int percentageComplete);

    }
}
