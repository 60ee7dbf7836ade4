-- View of the Rectangle graphic object. Called each time the element draws, with the element (its properties
-- read by name) and the renderer to draw on (BRASANO.Core.Rendering.GraphicRenderer): the Fill fills the
-- element's box inside a Border Thickness pixels wide, CornerRadius rounds the corners, and an enabled
-- Animation.FillLevel fills only part of the box.
return function(element, graphic)
    graphic:setPen(element.Border, element.Thickness)
    graphic:setBrush(element.Fill)
    graphic:drawRect(0, 0, element.ActualWidth, element.ActualHeight, element.CornerRadius, element["Animation.FillLevel"])
end
