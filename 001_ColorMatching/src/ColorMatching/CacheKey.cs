/*
 * Name-and-version key whose equality ignores the case of Name under the current culture and needs
 * equal Version.
 */
using System;

namespace ColorMatching
{
  public struct CacheKey
  {
    public string Name;
    public int Version;

    public static bool operator ==(
      CacheKey left,
      CacheKey right)
    {
      return string.Compare(left.Name, right.Name, true) == 0 && left.Version == right.Version;
    }

    public static bool operator !=(
      CacheKey left,
      CacheKey right)
    {
      return !(left == right);
    }

    public override bool Equals(object obj)
    {
      return obj is CacheKey other && other == this;
    }

    public override int GetHashCode()
    {
      // Uses the same culture-aware case folding as ==, so equal keys hash equally; a null Name
      // hashes to 0.
      int nameHash = this.Name == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Name);
      return nameHash ^ this.Version;
    }
  }
}
