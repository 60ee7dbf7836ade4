-- The Flat theme (the default theme of the screen design): a NavigationSwitch keeps the values of its own definition.
return {}
