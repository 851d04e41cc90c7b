// Stand-in for the maker's patient data library MasterDataComponents: the genders a patient can have.
namespace MasterDataComponents
{
    /// <summary>
    /// Gender of a patient; the value is the index into the GenderList resource that
    /// <see cref="HumanPatientData.Gender"/> holds.
    /// </summary>
    public enum PatientsGender
    {
        Male = 0,
        Female = 1,
        Other = 2
    }
}
