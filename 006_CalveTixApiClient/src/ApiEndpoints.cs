/*
 * Builds the relative URL templates of the version-one API as compile-time constant strings,
 * nested in static classes that follow the path hierarchy. Each template is assembled by
 * interpolating VersionBase or a sibling base constant. Placeholders such as {organizationId} are
 * left in braces for the caller to fill before sending a request.
 */
namespace CalveTix.ApiClient;

internal static class ApiEndpoints
{
	internal static class V1
	{
		/// <summary>
		/// Every template begins with this prefix, so changing it moves all endpoints to another
		/// version path at once.
		/// </summary>
		private const string VersionBase = $"/v1";

		internal static class Locations
		{
			private const string LocationsBase = $"{VersionBase}/locations";

			internal const string GetAll = $"{LocationsBase}";
		}

		internal static class Organizations
		{

			private const string OrganizationsBase = $"{VersionBase}/organizations";

			/// <summary>
			/// Doubled braces in an interpolated string emit literal braces, so this yields
			/// /v1/organizations/{organizationId} with the placeholder kept intact.
			/// </summary>
			private const string OrganizationBase = $"{VersionBase}/organizations/{{organizationId}}";

			internal static class OrganizationUsers
			{
				private const string UsersBase = $"{VersionBase}/organizations/{{organizationId}}/users";
				private const string UserBase = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}";

				internal const string GetUsers = $"{VersionBase}/organizations/{{organizationId}}/users";

				/// <summary>
				/// Resolves to /v1/organizations/{organizationId}/users/{userId}/assignments, so
				/// both the organization and the user identifier must be substituted.
				/// </summary>
				internal const string Assign = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/assignments";

				internal const string SetRoles = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/roles";

				internal const string SendMagicLink = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/magic-link";

				internal static class UserCaseStudies
				{
					private const string UserCaseStudiesBase = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies";

					/// <summary>
					/// Unlike the per-species Create paths below, this template and GetResults also
					/// need a {caseStudyId} value.
					/// </summary>
					internal const string CalculateResults = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies/{{caseStudyId}}/calculate";

					internal const string GetResults = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies/{{caseStudyId}}/case-study-results";

					internal static class Broiler
					{
						private const string BroilerBase = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies/case-studies-broiler";

						internal const string Create = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies/case-studies-broiler";
					}

					internal static class FeedOnly
					{
						private const string FeedOnlyBase = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies/case-studies-feedonly";

						internal const string Create = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies/case-studies-feedonly";
					}

					internal static class Pig
					{
						private const string PigBase = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies/case-studies-pig";

						internal const string Create = $"{VersionBase}/organizations/{{organizationId}}/users/{{userId}}/case-studies/case-studies-pig";
					}
				}
			}
		}

		internal static class Users
		{
			private const string UsersBase = $"{VersionBase}/users";

			/// <summary>
			/// GetUsers and Create both resolve to /v1/users, and the three templates after them
			/// all resolve to the same /v1/users/{userId}.
			/// </summary>
			internal const string GetUsers = $"{UsersBase}";

			internal const string Create = $"{UsersBase}";

			internal const string Deactivate = $"{UsersBase}/{{userId}}";

			internal const string Activate = $"{UsersBase}/{{userId}}";

			internal const string GetUser = $"{UsersBase}/{{userId}}";
		}
	}
}
