/*
 * Two enums that name view modes: single versus multiple permission views, and sub-version versus
 * permissions view.
 */
namespace Bestmix.Frontend.ViewModels.Management.SecurityRoles;

public enum EPermissionsView { SingleView, MultiView }
public enum EVersionWrapperView { SubVersionView, PermissionsView }
