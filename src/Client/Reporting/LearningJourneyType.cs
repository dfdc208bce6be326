namespace Garmerio.Components.Client.Reporting
{
	/// <summary>
	/// The learning journey lists: the current assignments (CsLearningCarousel names them
	/// Assignments, CsLearningJourney CurrentAssignments), the in-progress items and the history.
	/// </summary>
	public enum LearningJourneyType
	{
		CurrentAssignments = 0,
		Assignments = CurrentAssignments,
		InProgress = 1,
		History = 2
	}
}
