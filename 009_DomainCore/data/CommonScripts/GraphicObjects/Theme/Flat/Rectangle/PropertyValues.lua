-- The Flat theme (the default theme of the screen design): a Rectangle keeps the values of its own definition.
return {}
