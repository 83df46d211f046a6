using System;
using UnityEngine;
using Random = System.Random;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    /// <summary>The row of colour swatches of the actor-profile panel: the user picks one, a new actor gets a random one.</summary>
    public class ActorProfileColorStageManager : SerializedPropertyBase
    {
        [SerializeField] private Color[] _colors =
        {
            new Color(0.93f, 0.33f, 0.33f, 1f), new Color(0.96f, 0.65f, 0.26f, 1f), new Color(0.98f, 0.87f, 0.31f, 1f),
            new Color(0.45f, 0.82f, 0.40f, 1f), new Color(0.30f, 0.75f, 0.85f, 1f), new Color(0.36f, 0.50f, 0.95f, 1f),
            new Color(0.66f, 0.42f, 0.92f, 1f), new Color(0.93f, 0.45f, 0.75f, 1f)
        };

        private readonly Random _random = new Random();

        public event EventHandler<Color> onColorSelected;

        public int SelectedIndex { get; private set; } = -1;

        /// <summary>The swatch the user clicked.</summary>
        public void SelectColor(int index)
        {
            SelectedIndex = index;
            RaiseOnValueChanged();
            onColorSelected?.Invoke(this, _colors[index]);
        }

        /// <summary>Marks the swatch of the colour being edited (the nearest one), without raising a selection.</summary>
        public void SetSelectedColorElementOnEdit(Color color)
        {
            var nearest = float.MaxValue;
            for (var i = 0; i < _colors.Length; i++)
            {
                var c = _colors[i];
                var distance = (c.r - color.r) * (c.r - color.r) + (c.g - color.g) * (c.g - color.g) + (c.b - color.b) * (c.b - color.b);
                if (distance < nearest)
                {
                    nearest = distance;
                    SelectedIndex = i;
                }
            }
            RaiseOnValueChanged();
        }

        public Color SetRandomColor(bool notify)
        {
            SelectedIndex = _random.Next(_colors.Length);
            RaiseOnValueChanged();
            if (notify)
            {
                onColorSelected?.Invoke(this, _colors[SelectedIndex]);
            }
            return _colors[SelectedIndex];
        }
    }
}
