-- Colour sets read by ColorSetService: each file in Colors returns a table of sets keyed by set number; a set has a
-- Name and a ColorList of colour index = 0xRRGGBB. A project selects a set by its position, the app setting
-- DefaultColor by its name.
return {
    [1] = {
        Name = "Standard",
        ColorList = {
            [0] = 0x000000, [1] = 0x800000, [2] = 0x008000, [3] = 0x808000,
            [4] = 0x000080, [5] = 0x800080, [6] = 0x008080, [7] = 0xC0C0C0,
            [8] = 0x808080, [9] = 0xFF0000, [10] = 0x00FF00, [11] = 0xFFFF00,
            [12] = 0x0000FF, [13] = 0xFF00FF, [14] = 0x00FFFF, [15] = 0xFFFFFF
        }
    }
}
