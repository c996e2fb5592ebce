// Stand-in for the Virtual Earth map control (mapcontrol.ashx?v=6.2), which can't be had here: only what the
// part's script calls. It finds no places: a place found is the address searched for, which becomes the map's
// centre. Pins are drawn into the map's div as their title and description.
var VEShapeType = { Pushpin: 'Pushpin' };

function VEShape(type, point) {
    this.type = type;
    this.point = point;
}
VEShape.prototype.SetTitle = function (title) { this.title = title; };
VEShape.prototype.SetDescription = function (description) { this.description = description; };

function VEMap(id) {
    this.id = id;
    this.center = null;
}
VEMap.prototype.LoadMap = function () {
    document.getElementById(this.id).innerHTML = '';
};
VEMap.prototype.Find = function (what, where, findType, shapeLayer, startIndex, numberOfResults, showResults,
        createResults, useDefaultDisambiguation, setBestMapView, callback) {
    this.center = where;
    callback();
};
VEMap.prototype.GetCenter = function () { return this.center; };
VEMap.prototype.AddShape = function (shapes) {
    var div = document.getElementById(this.id);
    for (var i = 0; i < shapes.length; i++)
        div.innerHTML += '<div class="pin"><b>' + shapes[i].title + '</b><br />' + shapes[i].description + '</div>';
};
// there is no map to move: the pins stand in the div as they are
VEMap.prototype.SetMapView = function (shapes) { };
