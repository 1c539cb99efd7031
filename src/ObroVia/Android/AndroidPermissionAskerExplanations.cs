/*
 * Holds the texts for a dialog that explains why dangerous Android permissions are requested,
 * stored as a Unity asset that is loaded from Resources. dialogContent maps each not-granted
 * permission to its explanation through findExplanationFor. When a permission has no entry of its
 * own, findExplanationFor falls back to the permission that implies it. The distinct explanations
 * are then wrapped in an optional trimmed prefix and suffix. loadFromResource reports a missing
 * asset as an error value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Filesystem;
using com.beltelor.LORVARELLib.Functional;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using JetBrains.Annotations;
using UnityEngine;
using static com.beltelor.ObroVia.BuildPaths;

namespace com.beltelor.ObroVia.Android {
  [CreateAssetMenu(menuName = "Build/Android/Permission Asker Explanations")]
  public class AndroidPermissionAskerExplanations : ScriptableObject {

    public static readonly PathStr RESOURCE_PATH = "Android Permission Asker Explanations";
    public static readonly PathStr BUILD_PATH = GENERATED_RESOURCES_DIR / $"{RESOURCE_PATH}.asset";

    /// <summary>
    /// A null result from Resources.Load becomes an ErrorMsg that names the resource path.
    /// </summary>
    public static Either<ErrorMsg, AndroidPermissionAskerExplanations> loadFromResource() =>
      Resources.Load<AndroidPermissionAskerExplanations>(RESOURCE_PATH)
      .opt()
      .toRight(new ErrorMsg($"Can't load {nameof(AndroidPermissionAskerExplanations)} from resource '{RESOURCE_PATH}'!"));

    [SerializeField, NotNull] string _dialogTitle;
    public string dialogTitle => _dialogTitle;
    [SerializeField, NotNull] string _dialogOkButtonText;
    public string dialogOkButtonText => _dialogOkButtonText;
    [SerializeField, NotNull, TextArea(3, 10)] string _dialogContentPrefix;
    [SerializeField, NotNull, TextArea(3, 10)] string _dialogContentSuffix;

    [Serializable]
    public struct Explanation {
      [SerializeField, NotNull] string _permission;
      [SerializeField, NotNull, TextArea(3, 10)] string _explanation;

      public Explanation([NotNull] string permission, [NotNull] string explanation) {
        _permission = permission;
        _explanation = explanation;
      }

      public string permission => _permission;
      public string explantion => _explanation;

      public override string ToString() =>
        $"{nameof(Explanation)}[" +
        $"{nameof(permission)}: {permission}, " +
        $"{nameof(explantion)}: {explantion}" +
        "]";
    }

    [SerializeField, NotNull] Explanation[] _explanations;

    public struct ImpliedPermission {
      public readonly string permission, isImpliedBy;
      public ImpliedPermission(string permission, string isImpliedBy) {
        this.permission = permission;
        this.isImpliedBy = isImpliedBy;
      }
    }
    /// <summary>
    /// Each entry says that holding isImpliedBy also covers permission, so the explanation written
    /// for the implying permission can be reused for it.
    /// </summary>
    static readonly ImmutableList<ImpliedPermission> IMPLIED_PERMISSIONS = ImmutableList.Create(
      new ImpliedPermission(
        "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE"
      ),
      // https://developer.android.com/guide/topics/manifest/uses-permission-element.html#coarser-finer
      new ImpliedPermission(
        "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION"
      )
    );

    public Option<string> findExplanationFor(string permission) => 
      findExplanationFor(_explanations, IMPLIED_PERMISSIONS, permission);

    /// <summary>
    /// Tries a direct match first, and only when there is none follows the implied table and
    /// recurses on the implying permission. For example, ACCESS_COARSE_LOCATION with only
    /// ACCESS_FINE_LOCATION explained finds no direct entry, matches the second implied entry, and
    /// returns the fine-location text.
    /// </summary>
    public static Option<string> findExplanationFor(
      ICollection<Explanation> explanations, ICollection<ImpliedPermission> implied,
      string permission
    ) =>
      explanations
      .find(a => a.permission == permission)
      .map(a => a.explantion)
      || // if none, try to find explanation from the one that implies this
      implied
      .find(a => a.permission == permission)
      .flatMap(a => findExplanationFor(explanations, implied, a.isImpliedBy));
    
    public Option<string> dialogContent(IEnumerable<string> notGrantedPermissions) {
      // Permissions with no explanation are dropped after a warning. Distinct removes repeated
      // texts: if READ and WRITE external storage are both missing and only WRITE is explained,
      // that text appears once.
      var permissionExplanation = notGrantedPermissions
        .collect(permission => {
          var opt = findExplanationFor(permission);
          if (opt.isNone && Log.d.isWarn()) Log.d.warn(
            $"Cannot find explanation for permission '{permission}'!"
          );
          return opt;
        })
        .Distinct()
        .mkString("\n\n");

      // If no explanation is found at all, there is no dialog content, even when a prefix or
      // suffix is set.
      if (permissionExplanation.isEmpty()) return Option<string>.None;
      else {
        var builder = new StringBuilder();
        if (_dialogContentPrefix.nonEmpty()) {
          builder.AppendLine(_dialogContentPrefix.Trim());
          // The prefix's own line break plus two empty AppendLine calls leave two blank lines
          // before the first explanation.
          builder.AppendLine(); builder.AppendLine();
        }

        builder.Append(permissionExplanation); 

        if (_dialogContentSuffix.nonEmpty()) {
          // The joined explanations end without a newline, so these two breaks leave one blank
          // line before the suffix.
          builder.AppendLine(); builder.AppendLine();
          builder.AppendLine(_dialogContentSuffix.Trim());
        }

        return F.some(builder.ToString());
      }
    }
  }
}
