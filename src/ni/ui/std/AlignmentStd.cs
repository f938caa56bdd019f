namespace ni.ui.std {
  /// <summary>
  /// Unity's anchor presets: vertical (Top, Middle, Bottom or Stretch) then horizontal (Left,
  /// Right or Stretch). UIHelper.setAlignment turns one into a RectTransform's anchors.
  /// </summary>
  public enum AlignmentStd {
    TopLeft,
    TopStretch,
    MiddleLeft,
    MiddleRight,
    MiddleStretch,
    BottomStretch,
    StretchRight,
    StretchStretch
  }
}
