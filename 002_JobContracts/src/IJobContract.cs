namespace JobContracts
{
    public interface IJobContract
    {
        void MakeMeHappy();

        void SetReleaseKind(ReleaseKind kind);

        /// <summary>
        /// true switches the job on, false switches it off.
        /// </summary>
        void ChangeState(bool state);

        void Close();

        void OptionalMethod(object[] args);
    }

	public enum ReleaseKind
	{
		Alpha,
		Beta,
		Normal,
	}
}
