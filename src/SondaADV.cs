namespace VelocimetrADV
{
    /// <summary>
    /// The ADV probe carried by a Wozek.
    /// </summary>
    public class SondaADV
    {
    }
}
