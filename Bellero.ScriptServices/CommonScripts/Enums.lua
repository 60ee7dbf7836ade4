-- Global enums of the drawing scripts, run into the global environment when the script provider starts.
-- Alignment values are the bit flags of BRASANO.Core.Contracts.HorizontalAlignment and VerticalAlignment.

HorizontalAlignment = { Left = 1, Right = 2, Center = 4 }

VerticalAlignment = { Top = 32, Bottom = 64, Center = 128 }

-- How an image fills its area; 0 draws the image at its own size, 1 (Stretch) is what drawImage takes when a
-- layout gives no mode.
ProportionalMode = { None = 0, Stretch = 1, ProportionalStretch = 2, Uniform = 3, UniformToFill = 4 }
